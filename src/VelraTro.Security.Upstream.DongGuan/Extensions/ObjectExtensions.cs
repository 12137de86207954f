/*
 * Extension helpers that trim strings and turn model enums and numeric codes into other integer
 * codes, each through its own switch.
 */
using VelraTro.Security.Model;
using VelraTro.Security.Model.Enums.GZ;
using System;

namespace VelraTro.Security.Upstream.DongGuan
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// Gives the trimmed text, or null when HasVal reports no value.
        /// </summary>
        public static String Value( this String value ) => value.HasVal() ? value.Trim() : null;

        /// <summary>
        /// Any way not listed, including enum members added later, falls back to 1.
        /// </summary>
        public static Int32 ConvertToAttendType( this AttendWay attendWay ) => attendWay switch
        {
            AttendWay.FingerPrints => 6,
            AttendWay.IDCard => 5,
            AttendWay.HandPlam => 3,
            AttendWay.Face => 2,
            _ => 1,
        };

        /// <summary>
        /// Example: 7 gives 8, and any code other than 1, 7, 8 or 9 gives 16.
        /// </summary>
        public static Int32 ConvertToCorpType( this Int64 corpType ) => corpType switch
        {
            1 => 128,
            7 => 8,
            8 => 32,
            9 => 4,
            _ => 16,
        };

        /// <summary>
        /// Two members share the code 3, and members not listed take their ToInt value plus one.
        /// </summary>
        public static Int32 ConvertToPoliticsType( this PoliticsType politicsType ) => politicsType switch
        {
            PoliticsType.渊申公众 => 1,
            PoliticsType.共青团员 => 2,
            PoliticsType.普通市民 => 3,
            PoliticsType.群众 => 3,
            PoliticsType.中共党员 => 4,
            _ => politicsType.ToInt() + 1,
        };

        /// <summary>
        /// Only 1 to 4 have arms, so any other value makes the switch expression throw
        /// SwitchExpressionException.
        /// </summary>
        public static Int32 ConvertToProjectType( this SByte projectType ) => projectType switch
        {
            1 => 3,
            2 => 0,
            3 => 2,
            4 => 1,
        };
    }
}
