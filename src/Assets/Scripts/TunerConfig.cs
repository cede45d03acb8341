/// <summary>
/// XML-serialised tuner settings; the parameterless constructor sets averagingSamples to 10.
/// </summary>
public class TunerConfig
{
    public int averagingSamples;

    public TunerConfig()
    {
        averagingSamples = 10;
    }
}
