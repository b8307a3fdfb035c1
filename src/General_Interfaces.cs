using CyroRia.Characters;
using UnityEngine;

/// <summary>
/// Something the player can use in the world: chests, levers, gates, NPCs. The interaction prompt
/// shows the action term at the attachment point, or the locked term when not interactable.
/// </summary>
public interface IInteractable
{
    bool IsInteractable();
    void Interact(S_Character instigator);
    Transform GetAttachmentPoint();
    string GetActionTerm();
    string GetLockedTerm();
}

public interface ICompletable
{
    bool Completed { get; }
}

/// <summary>
/// Marker for what the reward queues hold: items, level-ups and verdal choices.
/// </summary>
public interface IReward
{
}
