// Stands in for the game's Menu scene(s), built in code.
namespace Scenes {
    static class Menu {
        public static void Register() {
        }
    }
}
