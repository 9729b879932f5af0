// Stands in for the game's Boards scene(s), built in code.
namespace Scenes {
    static class Boards {
        public static void Register() {
        }
    }
}
