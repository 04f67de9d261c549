using System.Collections.Generic;

using Battlepaths.Objects;

namespace Battlepaths
{
    /// <summary>
    /// A class linking an object on the playfield with its location.
    /// </summary>
    public class ObjectLocation
    {
        /// <summary>
        /// Creates an empty ObjectLocation instance.
        /// </summary>
        public ObjectLocation() { }

        /// <summary>
        /// The object on the map at the given position.
        /// </summary>
        public ObjectBase Object { get; set; }

        /// <summary>
        /// The position of the object on the playfield.
        /// </summary>
        public IntTupel Position { get; set; }
    }


    /// <summary>
    /// A class managing all objects (doors, teleporters, chests, ...) on a playfield. A tile
    /// holds at most one object.
    /// </summary>
    public class ObjectManager
    {
        /// <summary>
        /// All objects and their positions on the local playfield instance. Free sets this to
        /// null, so the manager must not be used after Free.
        /// </summary>
        private List<ObjectLocation> locations_ = new List<ObjectLocation>();

        /// <summary>
        /// Creates an empty ObjectManager instance. To use this class, it must be associated
        /// with a playfield instance using the Playfield property.
        /// </summary>
        public ObjectManager() { }

        /// <summary>
        /// Gets the associated playfield instance.
        /// </summary>
        public Playfield Playfield { get; set; }

        /// <summary>
        /// Adds an object to the playfield. Object ids that ObjectCreator does not know arrive
        /// as null and are not added.
        /// </summary>
        /// <param name="o">The object to be added.</param>
        /// <param name="position">The playfield position where the object is placed.</param>
        public void AddObject(ObjectBase o, IntTupel position)
        {
            if (o == null)
                return;

            ObjectLocation loc = new ObjectLocation();
            loc.Object = o;
            loc.Position = position;
            locations_.Add(loc);
        }

        /// <summary>
        /// Returns all objects of the given type, in the order they were added.
        /// </summary>
        public List<ObjectBase> FindObjects(ObjectType type)
        {
            List<ObjectBase> objects = new List<ObjectBase>();

            foreach (ObjectLocation ol in locations_)
            {
                if (ol.Object.Type == type)
                    objects.Add(ol.Object);
            }

            return objects;
        }

        /// <summary>
        /// Frees this ObjectManager instance.
        /// </summary>
        public void Free()
        {
            locations_.Clear();
            locations_ = null;
        }

        /// <summary>
        /// Gets the object locations in a rectangle; both corner positions count as inside.
        /// </summary>
        /// <param name="upperLeft">The top left coordinate of the search area.</param>
        /// <param name="lowerRight">The bottom right coordinate of the search area.</param>
        /// <returns>A list of object locations. If no objects are in this area, the list is
        /// empty.</returns>
        public List<ObjectLocation> GetObjectLocations(IntTupel upperLeft, IntTupel lowerRight)
        {
            List<ObjectLocation> objectLocations = new List<ObjectLocation>();

            foreach (ObjectLocation ol in locations_)
            {
                if (ol.Position.IsInOrOnRectangle(upperLeft, lowerRight))
                    objectLocations.Add(ol);
            }

            return objectLocations;
        }

        /// <summary>
        /// Returns the object on the given position, or null if there is none.
        /// </summary>
        public ObjectBase GetObjectOnPosition(IntTupel position)
        {
            foreach (ObjectLocation ol in locations_)
            {
                if (ol.Position == position)
                    return ol.Object;
            }

            return null;
        }

        /// <summary>
        /// Returns the teleport destination of this playfield that has the flag of the given
        /// teleporter, or null if there is none.
        /// </summary>
        public ObjectBase GetTeleporterDestination(Teleporter t)
        {
            foreach (ObjectLocation ol in locations_)
            {
                if (ol.Object.Type == ObjectType.TeleportDestination && ol.Object.Flag == t.Flag)
                    return ol.Object;
            }

            return null;
        }

        /// <summary>
        /// Sets the guarding monster group of a teleporter on the given position. The teleporter
        /// works only when that group has no member left.
        /// </summary>
        public void SetGroupIdOnPosition(int x, int y, int value)
        {
            foreach (ObjectLocation ol in locations_)
            {
                Teleporter t = ol.Object as Teleporter;

                if (t != null && ol.Position.X == x && ol.Position.Y == y)
                    t.GroupGuard = value;
            }
        }

        /// <summary>
        /// Associates this manager and all of its objects with the given playfield.
        /// </summary>
        public void SetPlayfield(Playfield p)
        {
            this.Playfield = p;

            foreach (ObjectLocation ol in locations_)
            {
                ol.Object.Playfield = p;
            }
        }

        /// <summary>
        /// Updates the animations of all objects.
        /// </summary>
        public void Update()
        {
            foreach (ObjectLocation ol in locations_)
            {
                ol.Object.Update();
            }
        }
    }
}
