// Stands in for the game's world singletons (Assembly-CSharp, global namespace): game and map managers, main camera, game feel.
using UnityEngine;

public class GameManager : MonoBehaviour
{
    private static GameManager inst;
    public static GameManager instance
    {
        get
        {
            if (inst == null) inst = new GameObject("GameManager").AddComponent<GameManager>();
            return inst;
        }
    }
    public bool isPlaying;
}

public class Map : MonoBehaviour { }

public class MapWrapper
{
    public Map Map;
    public string Name = "StandInMap";
}

public class MapManager : MonoBehaviour
{
    private static MapManager inst;
    public static MapManager instance
    {
        get
        {
            if (inst == null) inst = new GameObject("MapManager").AddComponent<MapManager>();
            return inst;
        }
    }
    public MapWrapper currentMap;

    // A map root for the point being played (GameRunner makes one per point).
    public void MakeMap()
    {
        if (currentMap != null && currentMap.Map != null) return;
        currentMap = new MapWrapper { Map = new GameObject("Map").AddComponent<Map>() };
        // The flat floor (top at GameRunner.FloorY) as a collider on Default, so ground casts find it.
        var floor = new GameObject("Floor");
        floor.transform.SetParent(currentMap.Map.transform, false);
        floor.transform.position = new Vector3(0f, GameRunner.FloorY - 5f, 0f);
        floor.AddComponent<BoxCollider2D>().size = new Vector2(GameRunner.ArenaHalfSize.x * 2f + 20f, 10f);
    }
}

public class MainCam : MonoBehaviour
{
    private static MainCam inst;
    public static MainCam instance
    {
        get
        {
            if (inst == null)
            {
                Camera c = Camera.main;
                inst = c.gameObject.GetComponent<MainCam>() ?? c.gameObject.AddComponent<MainCam>();
                inst.cam = c;
            }
            return inst;
        }
    }
    public Camera cam;
}

public static class GamefeelManager
{
    public static Vector2 LastShake;

    public static void GameFeel(Vector2 force) { LastShake = force; }
}
