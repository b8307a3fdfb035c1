/// <summary>
/// String constants naming the Unity tags for items, the player, missiles, traps and lifts.
/// </summary>
public class GameObjectTags
{
    public const string ITEM = "Item";
    public const string PLAYER = "Player";
    
    public const string MISSILE = "Missile";
    public const string TRAP = "Trap";
    public const string LIFT = "Lift";
}
