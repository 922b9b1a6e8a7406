/*
 * Enumerates the bot's four movement commands and its four facing directions.
 */
namespace Bot
{
    public enum Action
    {
        Right,
        Left,
        Forward,
        Backward,
    }

    public enum Direction
    {
        Top,
        Bottom,
        Left,
        Right,
    }
}
