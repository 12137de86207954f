/*
 * Model enums for people on a project: gender, ethnic group, phone carrier and kind of ID card.
 * The extensions in the GZ namespace turn each of them into the text or number that is sent
 * upstream.
 */
namespace VelraTro.Security.Model.Enums
{
    public enum Gender
    {
        未知 = 0,
        男 = 1,
        女 = 2,
    }

    /// <summary>民族, numbered as in GB 3304.</summary>
    public enum Race
    {
        /// <summary>
        /// Values count up from 1, so the last listed name is 56. Values 57 to 96 are undefined,
        /// and 97 is 其他.
        /// </summary>
        汉族 = 1, 蒙古族, 回族, 藏族, 维吾尔族, 苗族, 彝族, 壮族, 布依族, 朝鲜族, 满族, 侗族, 瑶族, 白族,
        土家族, 哈尼族, 哈萨克族, 傣族, 黎族, 傈僳族, 佤族, 畲族, 高山族, 拉祜族, 水族, 东乡族, 纳西族, 景颇族,
        柯尔克孜族, 土族, 达斡尔族, 仫佬族, 羌族, 布朗族, 撒拉族, 毛南族, 仡佬族, 锡伯族, 阿昌族, 普米族, 塔吉克族, 怒族,
        乌孜别克族, 俄罗斯族, 鄂温克族, 德昂族, 保安族, 裕固族, 京族, 塔塔尔族, 独龙族, 鄂伦春族, 赫哲族, 门巴族, 珞巴族, 基诺族,
        其他 = 97,
    }

    public enum PhoneType
    {
        移动 = 0,
        联通 = 1,
        电信 = 2,
        其他 = 3,
    }

    public enum IdCardType
    {
        有效期 = 0,
        长期 = 1,
    }
}
