// Scene built in code as its scene file holds it.
namespace Host
{
    public static class MarketplaceScene
    {
        public static void Build()
        {
        }
    }
}
