// Scene built in code as its scene file holds it.
namespace Host
{
    public static class CarRacingScene
    {
        public static void Build()
        {
        }
    }
}
