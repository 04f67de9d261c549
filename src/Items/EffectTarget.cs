/*
 * Names the two sides of an attack; Attacker is zero and so the default.
 */
namespace Battlepaths.Items
{
    public enum EffectTarget
    {
        Attacker,
        Defender,
    }
}
