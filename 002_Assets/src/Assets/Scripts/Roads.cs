using UnityEngine;

// A road tile instance and the children the spawn managers switch: the arrows and the side borders.
public class Roads
{
    public GameObject road;
    public GameObject leftArrow;
    public GameObject rightArrow;
    public GameObject leftBorder;
    public GameObject rightBorder;

    public Roads(GameObject road)
    {
        this.road = road;
        leftArrow = FindChild(road.transform, "LeftArrow");
        rightArrow = FindChild(road.transform, "RightArrow");
        leftBorder = FindChild(road.transform, "LeftBorder");
        rightBorder = FindChild(road.transform, "RightBorder");
    }

    // Depth-first search of the whole hierarchy under parent
    private static GameObject FindChild(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);

            if (child.name == childName)
            {
                return child.gameObject;
            }

            GameObject found = FindChild(child, childName);

            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
