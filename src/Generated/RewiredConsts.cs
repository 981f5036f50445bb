// Rewired's generated constants for the game's input setup: action ids (named as in RewiredInputStrings), category and layout ids.
namespace RewiredConsts
{
    public static partial class Action
    {
        /// <summary>
        /// Action ids run from 0 to 40 with no gaps, grouped by the prefix before the underscore.
        /// Being const, each value is copied into the code that uses it when that code compiles, so
        /// changing a value here requires rebuilding that code.
        /// </summary>
        public const int menu_Horizontal = 0;
        public const int menu_Vertical = 1;
        public const int menu_Up = 2;
        public const int menu_Down = 3;
        public const int menu_Left = 4;
        public const int menu_Right = 5;
        public const int menu_Back = 6;
        public const int menu_Close = 7;
        public const int menu_Select = 8;
        public const int menu_ToggleRumble = 9;
        /// <summary>
        /// Tank actions start at 10, right after the ten menu ids from 0 to 9.
        /// </summary>
        public const int tank_MoveHorizontal = 10;
        public const int tank_MoveVertical = 11;
        public const int tank_AimHorizontal = 12;
        public const int tank_AimVertical = 13;
        public const int tank_ShootBarrel = 14;
        public const int tank_ShootAddon = 15;
        public const int tank_Honk = 16;
        public const int lobby_ChangeColorLeft = 17;
        public const int lobby_ChangeColorRight = 18;
        public const int lobby_ReadyUp = 19;
        public const int lobby_Join = 20;
        public const int lobby_Leave = 21;
        public const int lobby_AddBot = 22;
        public const int lobby_RemoveBot = 23;
        public const int lobby_ServerMenu = 24;
        /// <summary>
        /// Debug actions take ids 25 to 29, between the lobby and chat groups.
        /// </summary>
        public const int debug_ActionBottomRow1 = 25;
        public const int debug_ActionBottomRow2 = 26;
        public const int debug_DPadDown = 27;
        public const int debug_DPadUp = 28;
        public const int debug_DebugCameraOpen = 29;
        public const int chat_emo_Toggle = 30;
        public const int chat_emo_Horizontal = 31;
        public const int chat_emo_Vertical = 32;
        public const int chat_text_Finish = 33;
        public const int chat_text_Quit = 34;
        public const int general_StartChat = 35;
        public const int general_OpenMenu = 36;
        public const int general_Action = 37;
        public const int general_ShowScore = 38;
        public const int online_Cancel = 39;
        /// <summary>
        /// 40 is the highest action id.
        /// </summary>
        public const int online_Action = 40;
    }

    public static partial class Category
    {
        /// <summary>
        /// Category ids form their own numbering, from 0 to 3; Menu being 1 has no link to
        /// menu_Vertical also being 1.
        /// </summary>
        public const int Default = 0;
        public const int Menu = 1;
        public const int Tank = 2;
        public const int Lobby = 3;
    }

    public static partial class Layout
    {
        public static partial class Joystick
        {
            /// <summary>
            /// Each controller type's default layout is 0. The same number in Joystick, Keyboard
            /// and Mouse is kept apart only by its enclosing class.
            /// </summary>
            public const int Default = 0;
        }

        public static partial class Keyboard
        {
            public const int Default = 0;
        }

        public static partial class Mouse
        {
            public const int Default = 0;
        }
    }
}
