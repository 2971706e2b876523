// Stand-in for the Entitas core (0.3x): an entity holds its components by component index.
using System;
using System.Collections.Generic;
using System.Text;

namespace Entitas {

    public partial class Entity {

        public delegate void EntityChanged(Entity entity, int index, IComponent component);
        public delegate void ComponentReplaced(Entity entity, int index, IComponent previousComponent, IComponent newComponent);

        public event EntityChanged OnComponentAdded;
        public event EntityChanged OnComponentRemoved;
        public event ComponentReplaced OnComponentReplaced;

        public int totalComponents { get { return _totalComponents; } }
        public int creationIndex { get { return _creationIndex; } }
        public bool isEnabled { get { return _isEnabled; } }
        public PoolMetaData poolMetaData { get { return _poolMetaData; } }

        readonly int _totalComponents;
        readonly int _creationIndex;
        readonly PoolMetaData _poolMetaData;
        readonly IComponent[] _components;
        bool _isEnabled = true;

        public Entity(int totalComponents, int creationIndex = 0, PoolMetaData poolMetaData = null) {
            _totalComponents = totalComponents;
            _creationIndex = creationIndex;
            _poolMetaData = poolMetaData;
            _components = new IComponent[totalComponents];
        }

        public Entity AddComponent(int index, IComponent component) {
            EnsureEnabled("add a component");
            if (HasComponent(index)) {
                throw new EntitasException("Cannot add component '" + ComponentName(index) + "' to " + this + ": it already has it.");
            }
            _components[index] = component;
            if (OnComponentAdded != null) {
                OnComponentAdded(this, index, component);
            }
            return this;
        }

        public Entity RemoveComponent(int index) {
            EnsureEnabled("remove a component");
            if (!HasComponent(index)) {
                throw new EntitasException("Cannot remove component '" + ComponentName(index) + "' from " + this + ": it does not have it.");
            }
            ReplaceComponentInternal(index, null);
            return this;
        }

        public Entity ReplaceComponent(int index, IComponent component) {
            EnsureEnabled("replace a component");
            if (HasComponent(index)) {
                ReplaceComponentInternal(index, component);
            } else if (component != null) {
                AddComponent(index, component);
            }
            return this;
        }

        /// <summary>
        /// The previous component is just dropped here. Entitas pushes it onto the index's
        /// component pool so that CreateComponent can reuse it.
        /// </summary>
        void ReplaceComponentInternal(int index, IComponent replacement) {
            var previousComponent = _components[index];
            if (replacement == null) {
                _components[index] = null;
                if (OnComponentRemoved != null) {
                    OnComponentRemoved(this, index, previousComponent);
                }
            } else {
                _components[index] = replacement;
                if (OnComponentReplaced != null) {
                    OnComponentReplaced(this, index, previousComponent, replacement);
                }
            }
        }

        public IComponent GetComponent(int index) {
            if (!HasComponent(index)) {
                throw new EntitasException("Cannot get component '" + ComponentName(index) + "' from " + this + ": it does not have it.");
            }
            return _components[index];
        }

        /// <summary>
        /// Always makes a new T and ignores index. Entitas instead reuses a component that an
        /// earlier removal or replacement left in that index's component pool, and makes a new one
        /// only when that pool is empty.
        /// </summary>
        public T CreateComponent<T>(int index) where T : IComponent, new() {
            return new T();
        }

        public bool HasComponent(int index) {
            return _components[index] != null;
        }

        public bool HasComponents(int[] indices) {
            for (int i = 0; i < indices.Length; i++) {
                if (_components[indices[i]] == null) {
                    return false;
                }
            }
            return true;
        }

        public IComponent[] GetComponents() {
            var components = new List<IComponent>();
            for (int i = 0; i < _components.Length; i++) {
                if (_components[i] != null) {
                    components.Add(_components[i]);
                }
            }
            return components.ToArray();
        }

        public int[] GetComponentIndices() {
            var indices = new List<int>();
            for (int i = 0; i < _components.Length; i++) {
                if (_components[i] != null) {
                    indices.Add(i);
                }
            }
            return indices.ToArray();
        }

        public void RemoveAllComponents() {
            for (int i = 0; i < _components.Length; i++) {
                if (_components[i] != null) {
                    ReplaceComponentInternal(i, null);
                }
            }
        }

        /// <summary>
        /// This stub keeps no retain count. A destroyed entity stays disabled and is never handed
        /// out again, whereas Entitas may reuse it once it is released.
        /// </summary>
        internal void Destroy() {
            RemoveAllComponents();
            OnComponentAdded = null;
            OnComponentReplaced = null;
            OnComponentRemoved = null;
            _isEnabled = false;
        }

        void EnsureEnabled(string action) {
            if (!_isEnabled) {
                throw new EntitasException("Cannot " + action + " on " + this + ": the entity was destroyed.");
            }
        }

        string ComponentName(int index) {
            return _poolMetaData != null && _poolMetaData.componentNames != null && index < _poolMetaData.componentNames.Length
                ? _poolMetaData.componentNames[index]
                : index.ToString();
        }

        public override string ToString() {
            var sb = new StringBuilder().Append("Entity_").Append(_creationIndex).Append("(");
            var indices = GetComponentIndices();
            for (int i = 0; i < indices.Length; i++) {
                if (i > 0) {
                    sb.Append(", ");
                }
                sb.Append(ComponentName(indices[i]));
            }
            return sb.Append(")").ToString();
        }
    }

    public class EntitasException : Exception {

        public EntitasException(string message) : base(message) {
        }
    }
}
