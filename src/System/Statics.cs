/*
 * Holds process-wide settings and singletons. Connection strings come from environment variables,
 * with built-in fallbacks. It also holds a Redis wrapper, the listen URL, a character filter
 * pattern, the time zone, one shared instance of each SQL and Excel data class, and the session
 * schedule. All are created when the class is first used, so an error in any initialiser surfaces
 * as a type initialisation error.
 */
using Server.SQL;
using Server.SQL.Excel;
using Server.Scheduler;

namespace Server.System
{
    public static class Statics
    {
        public static readonly string SQL_URL = Environment.GetEnvironmentVariable("SQL_URL") ?? "Host=192.168.1.2;Port=5432;Username=manager;Password=<db-password>;Database=project_thewar;";
        public static readonly string EXCEL_SQL_URL = Environment.GetEnvironmentVariable("EXCEL_SQL_URL") ?? "Host=192.168.1.2;Port=5432;Username=manager;Password=<db-password>;Database=project_thewar;";
        public static readonly string remoteUrl = Environment.GetEnvironmentVariable("REMOTE_URL") ?? "https://manager:<git-password>@git.example/Team.thewar/thewar_excel.git";

        /// <summary>
        /// Host "localhost" makes Redis use its in-memory dictionaries, so port, db and password go
        /// unused and the data lasts only as long as the process.
        /// </summary>
        public static readonly Redis redis = new Redis(host:"localhost", port : 6379, db : 1, password : "<redis-password>");

        public static readonly string URL = "https://0.0.0.0:4860";

        /// <summary>
        /// Matches any character that is not an ASCII letter, a digit, a Hangul syllable or a
        /// space.
        /// </summary>
        public static readonly string PATTERN = @"[^a-zA-Z0-9가-힣 ]";

        public static readonly TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("Korea Standard Time");

        public static DeckInfoSQL deckInfoSQL = new DeckInfoSQL();
        public static DeckUnitInfoSQL deckUnitInfoSQL = new DeckUnitInfoSQL();

        public static EquipmentrSQL equipmentrSQL = new EquipmentrSQL();

        public static UserSQL userSQL = new UserSQL();

        public static DynamicDataSQL dynamicDataSQL = new DynamicDataSQL();

        public static ConsumableItemSQL consumableItemSQL = new ConsumableItemSQL();

        public static EtcItemSQL etcItemSQL = new EtcItemSQL();

        public static ResetShopItemSQL resetShopItemSQL = new ResetShopItemSQL();

        public static ShopItemSQL shopItemSQL = new ShopItemSQL();

        public static StoryProgressSQL storyProgressSQL = new StoryProgressSQL();
    
        public static EquipmentDataExcel equipmentExcel = new EquipmentDataExcel();

        public static RandomRewardDataExcel randomRewardExcel = new RandomRewardDataExcel();

        public static RewardDataExcel rewardExcel = new RewardDataExcel();
        
        public static ShopItemDataExcel shopItemExcel = new ShopItemDataExcel();

        public static ConsumableItemDataExcel consumableItemExcel = new ConsumableItemDataExcel();

        public static ResetShopItemDataExcel resetShopItemExcel = new ResetShopItemDataExcel();

        /// <summary>
        /// The cron expression fires at second zero of every minute; Program calls Start on this
        /// schedule.
        /// </summary>
        public static Schedule<SessionScheduler> session = new Schedule<SessionScheduler>("sessionJob", "sessionGroup", "Session", "0 0/1 * 1/1 * ? *");
    }
}
