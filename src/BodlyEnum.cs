// Named by a using directive (GameSetting.cs); no type of the game is declared in it.
namespace BodlyEnum
{
}
