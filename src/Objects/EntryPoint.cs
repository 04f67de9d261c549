namespace Battlepaths.Objects
{
    /// <summary>
    /// An invisible marker where a player arriving from the map of its flag appears; flag 0 is
    /// the default entry. The loader registers its position as the map's entry position.
    /// </summary>
    public class EntryPoint : ObjectBase
    {
        public EntryPoint(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.EntryPoint;
            IsBlocking = false;
        }
    }
}
