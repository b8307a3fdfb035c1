/// <summary>
/// String constants naming the Unity layers for dead, enemy, player and boss objects.
/// </summary>
public class GameObjectLayers
{
    public const string DEAD = "Dead";
    public const string ENEMIES = "Enemies";
    public const string PLAYER = "Player";
    public const string BOSS = "Boss";
}
