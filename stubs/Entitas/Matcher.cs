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

        public int[] indices { get { return _allOfIndices; } }

        int[] _allOfIndices = new int[0];

        Matcher() {
        }

        /// <summary>
        /// Only all-of matching exists here. Entitas also offers AnyOf and NoneOf matchers.
        /// </summary>
        public static Matcher AllOf(params int[] indices) {
            return new Matcher { _allOfIndices = Distinct(indices) };
        }

        public bool Matches(Entity entity) {
            return entity.HasComponents(_allOfIndices);
        }

        static int[] Distinct(IEnumerable<int> indices) {
            return indices.Distinct().OrderBy(i => i).ToArray();
        }

        public override bool Equals(object obj) {
            var other = obj as Matcher;
            return other != null && _allOfIndices.SequenceEqual(other._allOfIndices);
        }

        public override int GetHashCode() {
            int hash = 17;
            foreach (var i in _allOfIndices) hash = hash * 31 + i;
            return hash;
        }

        public override string ToString() {
            return "AllOf(" + Names(_allOfIndices) + ")";
        }

        string Names(int[] indices) {
            return string.Join(", ", indices.Select(i => componentNames != null && i < componentNames.Length ? componentNames[i] : i.ToString()));
        }
    }
}
