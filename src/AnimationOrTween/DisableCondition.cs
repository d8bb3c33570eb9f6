/*
 * When to disable, signed like Direction: after reverse, never, or after forward.
 */
namespace AnimationOrTween {
    public enum DisableCondition {
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1
    }
}
