// Stand-in for the Entitas core (0.3x): matchers select entities by the component indices they hold.
using System.Collections.Generic;
using System.Linq;

namespace Entitas {

    public interface IMatcher {
        int[] indices { get; }
        bool Matches(Entity entity);
    }

    public class Matcher : IMatcher {

        public string[] componentNames;

        public int[] indices {
            get {
                if (_indices == null) {
                    _indices = _allOfIndices.Concat(_anyOfIndices).Concat(_noneOfIndices).Distinct().OrderBy(i => i).ToArray();
                }
                return _indices;
            }
        }

        public int[] allOfIndices { get { return _allOfIndices; } }
        public int[] anyOfIndices { get { return _anyOfIndices; } }
        public int[] noneOfIndices { get { return _noneOfIndices; } }

        int[] _indices;
        int[] _allOfIndices = new int[0];
        int[] _anyOfIndices = new int[0];
        int[] _noneOfIndices = new int[0];

        Matcher() {
        }

        public static Matcher AllOf(params int[] indices) {
            return new Matcher { _allOfIndices = Distinct(indices) };
        }

        public static Matcher AnyOf(params int[] indices) {
            return new Matcher { _anyOfIndices = Distinct(indices) };
        }

        public Matcher NoneOf(params int[] indices) {
            _noneOfIndices = Distinct(indices);
            _indices = null;
            return this;
        }

        public bool Matches(Entity entity) {
            return entity.HasComponents(_allOfIndices)
                && (_anyOfIndices.Length == 0 || entity.HasAnyComponent(_anyOfIndices))
                && !entity.HasAnyComponent(_noneOfIndices);
        }

        static int[] Distinct(IEnumerable<int> indices) {
            return indices.Distinct().OrderBy(i => i).ToArray();
        }

        public override bool Equals(object obj) {
            var other = obj as Matcher;
            return other != null
                && _allOfIndices.SequenceEqual(other._allOfIndices)
                && _anyOfIndices.SequenceEqual(other._anyOfIndices)
                && _noneOfIndices.SequenceEqual(other._noneOfIndices);
        }

        public override int GetHashCode() {
            int hash = 17;
            foreach (var i in _allOfIndices) hash = hash * 31 + i;
            foreach (var i in _anyOfIndices) hash = hash * 37 + i;
            foreach (var i in _noneOfIndices) hash = hash * 41 + i;
            return hash;
        }

        public override string ToString() {
            var parts = new List<string>();
            if (_allOfIndices.Length > 0) parts.Add("AllOf(" + Names(_allOfIndices) + ")");
            if (_anyOfIndices.Length > 0) parts.Add("AnyOf(" + Names(_anyOfIndices) + ")");
            if (_noneOfIndices.Length > 0) parts.Add("NoneOf(" + Names(_noneOfIndices) + ")");
            return string.Join(".", parts);
        }

        string Names(int[] indices) {
            return string.Join(", ", indices.Select(i => componentNames != null && i < componentNames.Length ? componentNames[i] : i.ToString()));
        }
    }
}
