/*
 * Stores, as an asset made from the Level For Car menu entry, one car's prefab, roads, obstacles
 * and power-up objects, its price, power-up flags and its Levels array.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Level For Car")]
public class LevelSettings : ScriptableObject
{
    public string carName;
    public GameObject carPrefab;
    public GameObject[] roads;
    public GameObject[] obstacles;
    public GameObject pillarLeft;
    public GameObject pillarRight;
    public GameObject fadePanel;

    // Power Ups
    public GameObject turn360;
    public GameObject shield;
    public GameObject hideObstaclesPowerUp;
    // Price
    public float price;

    public bool has360;
    public bool hasJymkhana;
    public bool hasShield;
    public bool hasHiding;

    public Levels[] level;
}
