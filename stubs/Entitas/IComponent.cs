// Stand-in for the Entitas core (0.3x): the marker interface of components.
namespace Entitas {

    public interface IComponent {
    }
}
