/*
 * Finds sprites by asset name from the inspector list and returns defaultSprite for unknown names.
 * Initialise must run before GetSprite, and for duplicate names the later list entry wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
    public Sprite defaultSprite;
    public List<Sprite> sprites;

    private Dictionary<string, Sprite> spriteMap;
    public void Initialise()
    {
        spriteMap = new Dictionary<string, Sprite>();
        foreach (Sprite s in sprites)
        {
            spriteMap[s.name] = s;
        }
    }
    public Sprite GetSprite(string spriteName)
    {
        if(spriteMap.ContainsKey(spriteName))
        {
            return spriteMap[spriteName];
        }
        return defaultSprite;
    }
}
