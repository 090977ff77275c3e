// Stand-in for XNA's sign-in services (Microsoft.Xna.Framework.GamerServices), which MonoGame
// does not have. Game1 names the namespace and calls nothing in it, so it stays empty.
namespace Microsoft.Xna.Framework.GamerServices
{
}
