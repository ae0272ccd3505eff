// Every scene the game loads by name, registered with the engine stand-in.
namespace Example
{
    public static class Scenes
    {
        public static void RegisterAll()
        {
            MenuScene.Register(); // MenuScene and PlayScene
            BattleScene.Register();
            ProfileScene.Register();
            ScrollScene.Register();
        }
    }
}
