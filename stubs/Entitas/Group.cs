// Stand-in for the Entitas core (0.3x): a group holds the pool's entities that its matcher matches, kept up to date by the pool.
using System.Collections.Generic;

namespace Entitas {

    public class Group {

        public int count { get { return _entities.Count; } }
        public IMatcher matcher { get { return _matcher; } }

        readonly IMatcher _matcher;
        readonly HashSet<Entity> _entities = new HashSet<Entity>();
        Entity[] _entitiesCache;

        public Group(IMatcher matcher) {
            _matcher = matcher;
        }

        /// <summary>
        /// This only updates the set and the cache. Entitas groups also raise their OnEntityAdded
        /// or OnEntityRemoved events at this point.
        /// </summary>
        public void HandleEntity(Entity entity) {
            bool changed = _matcher.Matches(entity) ? _entities.Add(entity) : _entities.Remove(entity);
            if (changed) {
                _entitiesCache = null;
            }
        }

        public bool ContainsEntity(Entity entity) {
            return _entities.Contains(entity);
        }

        public Entity[] GetEntities() {
            if (_entitiesCache == null) {
                _entitiesCache = new Entity[_entities.Count];
                _entities.CopyTo(_entitiesCache);
            }
            return _entitiesCache;
        }

        public Entity GetSingleEntity() {
            if (_entities.Count > 1) {
                throw new EntitasException("Cannot get the single entity from " + this + ": it holds " + _entities.Count + " entities.");
            }
            foreach (var entity in _entities) {
                return entity;
            }
            return null;
        }

        public override string ToString() {
            return "Group(" + _matcher + ")";
        }
    }
}
