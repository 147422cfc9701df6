/*
 * Inspector table that maps trap ids to sprite lists. The first matching define wins. When nothing
 * matches, Find returns a default define whose list is null, so TryGetSprite returns false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static TrapSpriteBundle;

public class TrapSpriteBundle : MonoBehaviour {
    [SerializeField]
    private List<SpriteDefine> defines;

    [Serializable]
    public struct SpriteDefine {
        public TrapID id;
        public List<Sprite> sprites;
    }

    public bool TryGetSprite(TrapID id, out List<Sprite> sprites) {
        var define = defines.Find(d => d.id == id);
        sprites = define.sprites;
        
        return sprites != null;
    }
}
