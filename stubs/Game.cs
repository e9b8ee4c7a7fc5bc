// Stand-in for the game's own types that the plugin touches. The field defaults are plain values
// of this stand-in, not the game's.
using UnityEngine;

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16
    }
}

public class Humanoid : MonoBehaviour
{
    public float m_walkSpeed = 2f;
    public float m_runSpeed = 6f;
    public float m_health = 100f;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData
        {
            public int m_maxStackSize = 50;
            public float m_aiAttackInterval = 2f;
        }
    }
}
