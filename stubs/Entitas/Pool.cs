// Stand-in for the Entitas core (0.3x): a pool creates and destroys entities and keeps its groups up to date.
using System;
using System.Collections.Generic;

namespace Entitas {

    public class PoolMetaData {

        public readonly string poolName;
        public readonly string[] componentNames;
        public readonly Type[] componentTypes;

        public PoolMetaData(string poolName, string[] componentNames, Type[] componentTypes) {
            this.poolName = poolName;
            this.componentNames = componentNames;
            this.componentTypes = componentTypes;
        }
    }

    public class Pool {

        public int totalComponents { get { return _totalComponents; } }
        public int count { get { return _entities.Count; } }
        public PoolMetaData metaData { get { return _metaData; } }

        readonly int _totalComponents;
        readonly PoolMetaData _metaData;
        readonly HashSet<Entity> _entities = new HashSet<Entity>();
        readonly Dictionary<IMatcher, Group> _groups = new Dictionary<IMatcher, Group>();
        readonly List<Group>[] _groupsForIndex;
        int _creationIndex;
        Entity[] _entitiesCache;

        public Pool(int totalComponents, int startCreationIndex = 0, PoolMetaData metaData = null) {
            _totalComponents = totalComponents;
            _creationIndex = startCreationIndex;
            _metaData = metaData;
            _groupsForIndex = new List<Group>[totalComponents];
        }

        public Entity CreateEntity() {
            // This always builds a new entity. Entitas reuses a destroyed entity from its reusable
            // stack when one is there and gives it the next creation index.
            var entity = new Entity(_totalComponents, _creationIndex++, _metaData);
            entity.OnComponentAdded += UpdateGroups;
            entity.OnComponentRemoved += UpdateGroups;
            entity.OnComponentReplaced += UpdateGroupsReplaced;
            _entities.Add(entity);
            _entitiesCache = null;
            return entity;
        }

        public void DestroyEntity(Entity entity) {
            if (!_entities.Remove(entity)) {
                throw new EntitasException("Cannot destroy " + entity + ": it is not in pool " + this + ".");
            }
            _entitiesCache = null;
            // Entitas raises the pool's OnEntityWillBeDestroyed and OnEntityDestroyed events
            // around this call, but this stub raises neither.
            entity.Destroy();
        }

        public void DestroyAllEntities() {
            foreach (var entity in GetEntities()) {
                DestroyEntity(entity);
            }
        }

        public bool HasEntity(Entity entity) {
            return _entities.Contains(entity);
        }

        public Entity[] GetEntities() {
            if (_entitiesCache == null) {
                _entitiesCache = new Entity[_entities.Count];
                _entities.CopyTo(_entitiesCache);
            }
            return _entitiesCache;
        }

        public Group GetGroup(IMatcher matcher) {
            Group group;
            if (!_groups.TryGetValue(matcher, out group)) {
                group = new Group(matcher);
                foreach (var entity in _entities) {
                    group.HandleEntity(entity);
                }
                _groups.Add(matcher, group);
                foreach (var index in matcher.indices) {
                    if (_groupsForIndex[index] == null) {
                        _groupsForIndex[index] = new List<Group>();
                    }
                    _groupsForIndex[index].Add(group);
                }
            }
            return group;
        }

        void UpdateGroups(Entity entity, int index, IComponent component) {
            var groups = _groupsForIndex[index];
            if (groups != null) {
                for (int i = 0; i < groups.Count; i++) {
                    groups[i].HandleEntity(entity);
                }
            }
        }

        void UpdateGroupsReplaced(Entity entity, int index, IComponent previousComponent, IComponent newComponent) {
            // This re-evaluates group membership. Entitas instead has the group raise its update
            // events with both the previous and the new component.
            UpdateGroups(entity, index, newComponent);
        }

        public override string ToString() {
            return _metaData != null ? _metaData.poolName : "Pool";
        }
    }
}
