/*
 * Per-grid selection state: the indices of selected vertices, plus a lock flag for each of
 * numVertices vertices, all starting unlocked.
 */
using System.Collections.Generic;

public class GridView
{
    public List<int> selected;
    public bool[] locked;

    public GridView(int numVertices)
    {
        selected = new List<int>();
        locked = new bool[numVertices];
        for(int i = 0; i < numVertices; i++)
        {
            locked[i] = false;
        }
    }
}
