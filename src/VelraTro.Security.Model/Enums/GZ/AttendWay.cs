/*
 * Enums for attendance method and political status, with extension methods that map the model's
 * Gender, Race, PhoneType and IdCardType to outgoing text or codes. Those four enums live in the
 * enclosing Enums namespace, so this file reaches them without a using; moving it out of that
 * namespace would need one.
 */
using System;

namespace VelraTro.Security.Model.Enums.GZ
{
    public enum AttendWay
    {
        Card = 0,
        FingerPrints = 1,
        IDCard = 2,
        HandPlam = 3,
        Face = 4,
    }

    public enum PoliticsType
    {
        中共党员 = 0,
        共青团员 = 1,
        群众 = 2,
        普通市民 = 3,
        渊申公众 = 4,
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// An undefined value such as (Gender)5 falls to 未知, just as 0 does.
        /// </summary>
        public static String ConvertToSex( this Gender gender ) => gender switch
        {
            Gender.男 => "男",
            Gender.女 => "女",
            _ => "未知",
        };

        /// <summary>
        /// Enum.IsDefined catches casts such as (Race)60. A defined value gives its own identifier,
        /// e.g. 汉族, and any other value gives 其他.
        /// </summary>
        public static String ConvertToNationality( this Race race ) => Enum.IsDefined(race) ? race.ToString() : Race.其他.ToString();

        /// <summary>
        /// Shifts the zero-based model codes up by one: 移动 0 gives 1 and 电信 2 gives 3. 其他 and any
        /// undefined value give 4.
        /// </summary>
        public static Int32 ConvertToPhoneType( this PhoneType phoneType ) => phoneType switch
        {
            PhoneType.移动 => 1,
            PhoneType.联通 => 2,
            PhoneType.电信 => 3,
            _ => 4,
        };

        /// <summary>
        /// Only 长期 maps to 2; 有效期 and any other value give 1.
        /// </summary>
        public static Int32 ConvertToIdCardType( this IdCardType idCardType ) => idCardType switch
        {
            IdCardType.长期 => 2,
            _ => 1,
        };
    }
}
