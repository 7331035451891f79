/*
 * Log destinations passed to Console.Info; Console, value 0, is the default.
 */
namespace AppearancePlus
{ 
    public enum LogLocation
    {
        Console,
        Ingame,
        ConsoleAndIngame
    }
}
