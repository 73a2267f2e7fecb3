// Named by a using directive (HomeManager.cs); no type of the game is declared in it.
namespace Network
{
}
