// Named by a using directive (Player.cs); no type of the game is declared in it.
namespace Monster
{
}
