/*
 * Maps a quick-chat index to its text; the sixteen entries form a 4 by 4 grid addressed as first
 * option * 4 + second option, and GetChatMessage does no range check of its own.
 */
namespace Tanknarok.Chat
{ 
    public class QuickChatUtils
    {
        public static string GetChatMessage(int index) => messageOptions[index];

        private static string[] messageOptions = new string[]
        {
            "LOL",
            "Nice one",
            "*!$%!",
            "GG",
            "Leaving now, see ya!",
            "WOW",
            "Message 07",
            "Message 08",
            "Message 09",
            "Message 10",
            "Message 11",
            "Message 12",
            "Message 13",
            "Message 14",
            "Message 15",
            "Message 16"
        };
    }
}
