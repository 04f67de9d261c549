namespace Battlepaths.Specials
{
    /// <summary>
    /// What a special does when it is carried out; the "type" attribute in specials.xml.
    /// Passive is zero: passive skills work through player flags and their special only
    /// describes them.
    /// </summary>
    public enum SpecialType
    {
        Passive, Damage, Enchant, Heal, Summon, Wormhole,
    }
}
