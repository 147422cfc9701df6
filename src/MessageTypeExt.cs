/*
 * Classifies MessageType values by enum order and small fixed sets, and maps them to a pose and a
 * voice name. The order-based checks depend on where Talk_WakeUp and Battle sit in the enum.
 */
using UnityEngine;

public static class MessageTypeExt
{
    public static bool IsCombination(this MessageType type)
    {
        return type == MessageType.Give ||
            type == MessageType.Got ||
            type == MessageType.GiveUp ||
            type == MessageType.FallOut;
    }

    public static bool IsTalk (this MessageType type)
    {
        if(type.IsCombination())
        {
            return false;
        }
        // Combination types are rejected first, even when they sit at or after Talk_WakeUp in the
        // enum.
        return type >= MessageType.Talk_WakeUp;
    }

    public static bool IsForBrain(this MessageType type)
    {
        return type >= MessageType.Battle;
    }

    public static bool IsSOS(this MessageType type)
    {
        // A type passes only if it is a talk type and also one of the listed cases.
        if(!type.IsTalk())
        {
            return false;
        }

        switch (type)
        {
            case MessageType.Help:
            case MessageType.HelpWait:
            case MessageType.HelpDown:
            case MessageType.GiveUp:
            case MessageType.FallOut:
            case MessageType.FallForce:
            case MessageType.GoAhead:
                return true;
        }
        return false;
    }

    public static CharaAction? Pose(this MessageType type, bool isTalk)
    {
        // Help maps to null and the other listed types to fixed actions. Every other type falls
        // through to jump when isTalk is true, and to run otherwise.
        switch(type)
        {
            case MessageType.Help:
                return null;
                
            case MessageType.WakeUp:
                return CharaAction.happy;

            case MessageType.DenyLift:
                return CharaAction.stop;

            case MessageType.HelpAnger:
                return CharaAction.happy;
                
            case MessageType.FallJoined:
                return CharaAction.happy;

            case MessageType.HelpDark:
                return CharaAction.sitkeep;

            case MessageType.HelpDrunk:
                return CharaAction.damagekeep;

            case MessageType.HelpHunger:
                return CharaAction.sitkeep;
        }

        return isTalk ? CharaAction.jump : CharaAction.run;
    }

    public static string VoiceSound(this MessageType type)
    {
        // Tile and give/got messages return an empty name; every other type returns "voice".
        if (type == MessageType.TileItem ||    // タイルの処理
            type == MessageType.Give || type == MessageType.Got)   // あげる貰う
        {
            return "";
        }
        return "voice";
    }
}
