/*
 * Shared definitions for the account client and server: a struct for one package, a struct for the
 * parts of an encrypted file, and byte-sized enums for server commands, registration field tags,
 * login kinds and the answer status. Because these enums are bytes with set values, each member
 * stands for one byte value that both sides must read the same way. The other enums are plain int
 * lists for window display, language, search engine and country, numbered by position.
 */
using System;

namespace PublicInterface
{
    /// <summary>
    /// one request or answer between BaseClient and the account server
    /// </summary>
    public struct TransPack
    {
        /// <summary>
        /// The command is held as a raw byte, so it can carry a value that no BussinessCommand
        /// member names.
        /// </summary>
        public byte Command;
        /// <summary>
        /// TransPack is a struct, so copying one copies this array reference, not the bytes, and
        /// both copies share one Argument array.
        /// </summary>
        public byte[] Argument;
        public DateTime TimeStamp;
        /// <summary>
        /// In a default TransPack this is false and both arrays are null.
        /// </summary>
        public bool HasSignature;
        public byte[] Signature;
    }

    /// <summary>
    /// the parts of a file written by PublicMethod.SaveFileBytes
    /// </summary>
    public struct EncryptedFileStruct
    {
        /// <summary>
        /// Being a byte, this count can be at most 255.
        /// </summary>
        public byte HeadRandomCount;
        public byte[] HeadRandom;
        public byte[] Key;
        public byte[] Cipher;
        /// <summary>
        /// Nothing in the struct ties this to Cipher.Length; the two fields are set separately.
        /// </summary>
        public int CipherLength;
        public byte[] EndRandom;
    }

    /// <summary>
    /// commands of the account server
    /// </summary>
    public enum BussinessCommand : byte
    {
        /// <summary>
        /// Every value is set explicitly, so reordering the members does not change the byte that
        /// stands for a command.
        /// </summary>
        BC_EMAIL_REQUIRE = 0x01,
        BC_USER_REGIST = 0x02,
        BC_UKEY_BIND = 0x03,
        BC_COMPUTER_BIND = 0x04,
        BC_CHANGE_PASSWORD = 0x05,
        BC_RESET_PASSWORD = 0x06,
        BC_USER_LOGIN = 0x07,
        BC_UKEY_LOGIN = 0x08,
        BC_SYNC_TIME = 0x09,
        BC_HEARTBEAT = 0x0A
    }

    /// <summary>
    /// tags of the fields that BaseClient.RegistInfo sends
    /// </summary>
    public enum RegistInterface : byte
    {
        /// <summary>
        /// Only the first tag is set. The rest count up by one, so REGIST_INFO_PWD is 0x02 and
        /// REGIST_INFO_MEMO is 0x0E. Inserting a member in the middle would shift every later tag.
        /// </summary>
        REGIST_INFO_USERID = 0x01,
        REGIST_INFO_PWD,
        REGIST_INFO_REGISTCODE,
        REGIST_INFO_EMAIL,
        REGIST_INFO_NAME,
        REGIST_INFO_INDUSTRY,
        REGIST_INFO_PHONE,
        REGIST_INFO_MOBILE,
        REGIST_INFO_WEB,
        REGIST_INFO_PROVINCE,
        REGIST_INFO_CITY,
        REGIST_INFO_QQ,
        REGIST_INFO_MSN,
        REGIST_INFO_MEMO
    }

    /// <summary>
    /// kinds of BC_USER_LOGIN
    /// </summary>
    public enum LoginInterface : byte
    {
        /// <summary>
        /// The kinds start at 0x01, so 0x00 names no login kind.
        /// </summary>
        LOGIN_BASEDUKEY_NEGOTIATION = 0x01,
        LOGIN_COMPUTER = 0x02
    }

    /// <summary>
    /// first byte of an answer
    /// </summary>
    public enum CmdResponse : byte
    {
        /// <summary>
        /// 0x00 marks a completed command and 0x01 an error.
        /// </summary>
        CR_COMPLETE = 0x00,
        CR_ERROR = 0x01
    }

    /// <summary>
    /// how ShellExecute shows the window
    /// </summary>
    public enum ShowCommands
    {
        /// <summary>
        /// This is the value of the Win32 show-window constant of the same name, which shows a
        /// window without activating it.
        /// </summary>
        SW_SHOWNOACTIVATE = 4
    }

    public enum Language
    {
        /// <summary>
        /// CN is 0, so a Language variable that is never set holds CN.
        /// </summary>
        CN,
        EN
    }

    public enum Searcher
    {
        /// <summary>
        /// Google is 0, so a Searcher variable that is never set holds Google.
        /// </summary>
        Google,
        Yahoo,
        Bing,
        Alibaba,
        Baidu
    }

    public enum Country
    {
        /// <summary>
        /// All is 0, the default of a Country variable. Each later member counts up from it by
        /// position: Afghanistan is 1 and China is 46.
        /// </summary>
        All,
        Afghanistan,
        Aland_Islands,
        Albania,
        Algeria,
        American_Samoa,
        Andorra,
        Angola,
        Anguilla,
        Antarctica,
        Antigua_and_Barbuda,
        Argentina,
        Armenia,
        Aruba,
        Australia,
        Austria,
        Azerbaijan,
        Bahamas,
        Bahrain,
        Bangladesh,
        Barbados,
        Belarus,
        Belgium,
        Belize,
        Benin,
        Bermuda,
        Bhutan,
        Bolivia_Plurinational_State_of,
        Bonaire_Sint_Eustatius_and_Saba,
        Bosnia_and_Herzegovina,
        Botswana,
        Bouvet_Island,
        Brazil,
        British_Indian_Ocean_Territory,
        Brunei_Darussalam,
        Bulgaria,
        Burkina_Faso,
        Burundi,
        Cambodia,
        Cameroon,
        Canada,
        Cape_Verde,
        Cayman_Islands,
        Central_African_Republic,
        Chad,
        Chile,
        China,
        Christmas_Island,
        Cocos_Keeling_Islands,
        Colombia,
        Comoros,
        Congo,
        Congo_the_Democratic_Republic_of_the,
        Cook_Islands,
        Costa_Rica,
        Cote_dIvoire,
        Croatia,
        Cuba,
        Curacao,
        Cyprus,
        Czech_Republic,
        Denmark,
        Djibouti,
        Dominica,
        Dominican_Republic,
        Ecuador,
        Egypt,
        El_Salvador,
        Equatorial_Guinea,
        Eritrea,
        Estonia,
        Ethiopia,
        Falkland_Islands_Malvinas,
        Faroe_Islands,
        Fiji,
        Finland,
        France,
        French_Guiana,
        French_Polynesia,
        French_Southern_Territories,
        Gabon,
        Gambia,
        Georgia,
        Germany,
        Ghana,
        Gibraltar,
        Greece,
        Greenland,
        Grenada,
        Guadeloupe,
        Guam,
        Guatemala,
        Guernsey,
        Guinea,
        Guinea_Bissau,
        Guyana,
        Haiti,
        Heard_Island_and_McDonald_Islands,
        Holy_See_Vatican_City_State,
        Honduras,
        Hong_Kong,
        Hungary,
        Iceland,
        India,
        Indonesia,
        Iran,
        Iraq,
        Ireland,
        Isle_of_Man,
        Israel,
        Italy,
        Jamaica,
        Japan,
        Jersey,
        Jordan,
        Kazakhstan,
        Kenya,
        Kiribati,
        Korea_Democratic_Peoples_Republic_of,
        Korea_Republic_of,
        Kuwait,
        Kyrgyzstan,
        Lao_Peoples_Democratic_Republic,
        Latvia,
        Lebanon,
        Lesotho,
        Liberia,
        Libyan_Arab_Jamahiriya,
        Liechtenstein,
        Lithuania,
        Luxembourg,
        Macao,
        Macedonia_the_former_Yugoslav_Republic_of,
        Madagascar,
        Malawi,
        Malaysia,
        Maldives,
        Mali,
        Malta,
        Marshall_Islands,
        Martinique,
        Mauritania,
        Mauritius,
        Mayotte,
        Mexico,
        Micronesia_Federated_States_of,
        Moldova_Republic_of,
        Monaco,
        Mongolia,
        Montenegro,
        Montserrat,
        Morocco,
        Mozambique,
        Myanmar,
        Namibia,
        Nauru,
        Nepal,
        Netherlands,
        New_Caledonia,
        New_Zealand,
        Nicaragua,
        Niger,
        Nigeria,
        Niue,
        Norfolk_Island,
        Northern_Mariana_Islands,
        Norway,
        Oman,
        Pakistan,
        Palau,
        Palestinian,
        Panama,
        Papua_New_Guinea,
        Paraguay,
        Peru,
        Philippines,
        Pitcairn,
        Poland,
        Portugal,
        Puerto_Rico,
        Qatar,
        Reunion,
        Romania,
        Russian_Federation,
        Rwanda,
        Saint_Barthelemy,
        Saint_Helena_Ascension_and_Tristan_da_Cunha,
        Saint_Kitts_and_Nevis,
        Saint_Lucia,
        Saint_Martin_French_part,
        Saint_Pierre_and_Miquelon,
        Saint_Vincent_and_the_Grenadines,
        Samoa,
        San_Marino,
        Sao_Tome_and_Principe,
        Saudi_Arabia,
        Senegal,
        Serbia,
        Seychelles,
        Sierra_Leone,
        Singapore,
        Sint_Maarten_Dutch_part,
        Slovakia,
        Slovenia,
        Solomon_Islands,
        Somalia,
        South_Africa,
        South_Sudan,
        Spain,
        Sri_Lanka,
        Sudan,
        Suriname,
        Svalbard_and_Jan_Mayen,
        Swaziland,
        Sweden,
        Switzerland,
        Syrian_Arab_Republic,
        Taiwan,
        Tajikistan,
        Tanzania_United_Republic_of,
        Thailand,
        Timor_Leste,
        Togo,
        Tokelau,
        Tonga,
        Trinidad_and_Tobago,
        Tunisia,
        Turkey,
        Turkmenistan,
        Tuvalu,
        Uganda,
        Ukraine,
        United_Arab_Emirates,
        United_Kingdom,
        United_States,
        Uruguay,
        Uzbekistan,
        Vanuatu,
        Venezuela_Bolivarian_Republic_of,
        Viet_Nam,
        Virgin_Islands_British,
        Virgin_Islands_US,
        Wallis_and_Futuna,
        Western_Sahara,
        Yemen,
        Zambia,
        /// <summary>
        /// Zimbabwe, the last member, is 246. Adding or removing a member anywhere above it
        /// renumbers every member that follows the change.
        /// </summary>
        Zimbabwe
    }
}
