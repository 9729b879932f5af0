// Stands in for the game's Map scene(s), built in code.
namespace Scenes {
    static class Map {
        public static void Register() {
        }
    }
}
