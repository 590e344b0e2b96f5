/*
 * Stores login tokens as hashes through RedisHelper and keeps a per-user record, keyed
 * "UserId"+id, that names the user's current token and counts logins, logouts and queries. Add and
 * WapAdd write the token hash with a lifetime of Interval seconds, delete the user's previous
 * token, and then update the user record. First reads a token back, pushes its expiry forward when
 * less than half the interval remains, and counts the lookup. OpenAppAdd stores open-app tokens
 * with start and end times under a separate "OpenUserId"+id record, and FirstAppToken reads those
 * times back. Delete and First choose the WAP login database for keys that start with WAP_ or are
 * longer than 32 characters.
 */
using System;
using System.Collections.Generic;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.BasicModels;
namespace BELVADEX.Caller.Framework.Token
{
    /// <summary>
    /// token存储类
    /// </summary>
    public class TokenRepository : ITokenRepository
    {

        /// <summary>
        /// These field and key names are used only for open-app tokens. An open-app login therefore
        /// updates "OpenUserId"+id and does not replace the Token field of the ordinary user
        /// record.
        /// </summary>
        private const string _OPEN_TOKEN = "OpenToken";
        private const string _OPEN_USERID = "OpenUserId";

        /// <summary>
        /// Timeout holds the expiry as UTC DateTime ticks. CreateTime, LastTime and the other times
        /// hold DateTime.ToString() text in the server's current culture.
        /// </summary>
        private const string _TOKEN = "Token";
        private const string _USERID = "UserId";
        private const string _TIMEOUT = "Timeout";
        private const string _CREATETIME = "CreateTime";
        private const string _LASTTIME = "LastTime";
        private const string _LOGOUTTIME = "LogoutTime";
        private const string _LOGOUTCOUNT = "LogoutCount";
        private const string _LOGINCOUNT = "LoginCount";
        private const string _LOGINTIME = "LoginTime";
        private const string _QUERYCOUNT = "QueryCount";
        private const string _QUERYTIME = "QueryTime";
        /// <summary>
        /// These are the fields FirstAppToken fetches in one call. Referring to the consts declared
        /// below is fine, because consts are compile-time values.
        /// </summary>
        private static string[] APP_TOKEN_KEYS = new string[] { _ENDTIME, _STARTTIME, _CREATETIME, _USERID };
        private const string _STARTTIME = "StartTime";
        private const string _ENDTIME = "EndTime";

        public TokenRepository()
        {
            // Interval is in seconds; every use passes it to AddSeconds.
            Interval = ConfigService.TokenExpirationTime;
        }
        /// <summary>
        /// token有效期
        /// </summary>
        public int Interval { get; set; }

        public void Delete(string key)
        {
            // key must not be null, because StartsWith is called on it. For example, a
            // 40-character key selects the WAP database, while a 32-character key without the WAP_
            // prefix uses the default (null).
            int? wapLoginDbNum = key.StartsWith("WAP_") || key.Length > 32 ? ConfigService.RedisWapLoginDbNum : (int?)null;
            // The owner is read before the token hash is deleted, because the user id is stored
            // only inside that hash. The owner's record then gets an empty Token, a logout time
            // and one more LogoutCount.
            var userId =Convert.ToInt32(RedisHelper.GetHashSync(key, _USERID, wapLoginDbNum));
            RedisHelper.DeleteKeySync(key, wapLoginDbNum);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(_TOKEN, "");
            dic.Add(_LOGOUTTIME, DateTime.UtcNow.ToString());
            RedisHelper.SetHashDicSync(_USERID + userId, dic, wapLoginDbNum);
            RedisHelper.HashIncrementSync(_USERID + userId, _LOGOUTCOUNT, wapLoginDbNum);
        }
        /// <summary>
        /// Always reads the WAP database, whatever the key looks like. Returns null for a blank key
        /// or a hash with no UserId. Otherwise it stamps the query on the ordinary "UserId"+id
        /// record, not the open-app one, and returns the stored times without extending the expiry.
        /// </summary>
        public BELVADEX.Caller.Framework.Token.IToken FirstAppToken(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return null;
            Token token = new Token();
            int? wapLoginDbNum = ConfigService.RedisWapLoginDbNum;
            Dictionary<string, string> result = RedisHelper.GetHashDicSync(key, APP_TOKEN_KEYS, wapLoginDbNum);
            var expireTime = new DateTime(Convert.ToInt64(RedisHelper.GetHashSync(key, _TIMEOUT, wapLoginDbNum)), DateTimeKind.Utc);
            if (result == null || string.IsNullOrEmpty(result[_USERID]))
                return null;
            //更改Token的查询记录

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(_QUERYTIME, DateTime.UtcNow.ToString());
            RedisHelper.SetHashDicSync(_USERID + result[_USERID], dic, wapLoginDbNum);
            RedisHelper.HashIncrementSync(_USERID + result[_USERID], _QUERYCOUNT, wapLoginDbNum);
            // The times are parsed with Convert.ToDateTime in the current culture, which has to
            // match the culture OpenAppAdd wrote them in.
            return new Token { UserId = Convert.ToInt32(result[_USERID]), Key = key, CreatTime =Convert.ToDateTime(result[_CREATETIME]), StartTime = Convert.ToDateTime(result[_STARTTIME]), EndTime = Convert.ToDateTime(result[_ENDTIME]) };

        }

        public IToken First(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return null;
            Token token = new Token();
            int? wapLoginDbNum = null;
            // The database is chosen by the same rule as Delete: a WAP_ prefix or a length over 32
            // selects the WAP database.
            if (key.StartsWith("WAP_"))
            {
                wapLoginDbNum = ConfigService.RedisWapLoginDbNum;
            }
            if (key.Length > 32) {
                wapLoginDbNum = ConfigService.RedisWapLoginDbNum;
            }
            var userId = RedisHelper.GetHashSync(key, _USERID, wapLoginDbNum);
            var expireTime = new DateTime(Convert.ToInt64(RedisHelper.GetHashSync(key, _TIMEOUT, wapLoginDbNum)),DateTimeKind.Utc);
            if (string.IsNullOrEmpty(userId))
                return null;
            // This is a sliding expiry, renewed only when less than half of Interval is left, so
            // most lookups skip the writes. Keys of exactly 64 characters are never extended. For
            // example, with Interval 7200 a token expiring in 50 minutes (under 3600 s) moves to
            // now plus 2 hours, while one expiring in 90 minutes is left alone.
            if (expireTime < DateTime.UtcNow.AddSeconds(Interval / 2) && key.Length != 64)
            {
                DateTime statime = DateTime.UtcNow.AddSeconds(Interval);
                // Both the key's TTL and its stored Timeout field are moved, so the next check
                // sees the new time.
                RedisHelper.ExpireSync(key, statime, wapLoginDbNum);
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add(_TIMEOUT, statime.Ticks.ToString());
                dic.Add(_LASTTIME, DateTime.UtcNow.ToString());
                RedisHelper.SetHashDicSync(key, dic, wapLoginDbNum);
            }
            //更改Token的查询记录
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            // Each successful lookup stamps QueryTime and increments QueryCount on the owner's
            // record, in the same database as the token.
            dic2.Add(_QUERYTIME, DateTime.UtcNow.ToString());
            RedisHelper.SetHashDicSync(_USERID + userId, dic2, wapLoginDbNum);
            RedisHelper.HashIncrementSync(_USERID + userId, _QUERYCOUNT, wapLoginDbNum);
            // Only UserId and Key are filled in; the time properties keep their defaults.
            return new Token { UserId = Convert.ToInt32(userId), Key = key };
        }

        public void Add(IToken token)
        {
            // Add writes to the default database only. The token hash gets UserId, CreateTime,
            // Timeout ticks and LastTime, with a TTL of Interval seconds.
            DateTime expireTime = DateTime.UtcNow.AddSeconds(Interval);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(_USERID, token.UserId.ToString());
            dic.Add(_CREATETIME, DateTime.UtcNow.ToString());
            dic.Add(_TIMEOUT, expireTime.Ticks.ToString());
            dic.Add(_LASTTIME, DateTime.UtcNow.ToString());
            RedisHelper.SetHashDicSync(token.Key, dic);
            RedisHelper.ExpireSync(token.Key, DateTime.UtcNow.AddSeconds(Interval));
            // The old token must be read before the user record is overwritten below, otherwise it
            // could no longer be found. It is deleted unless it is the same key or is 64
            // characters long.
            string oldToken = RedisHelper.GetHashSync(_USERID + token.UserId, _TOKEN);
            if (!string.IsNullOrEmpty(oldToken) && !oldToken.Equals(token.Key)&& oldToken.Length!=64)//删除掉老的token
            {
                RedisHelper.DeleteKeySync(oldToken);
            }
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add(_TOKEN, token.Key);
            dic2.Add(_LASTTIME, DateTime.UtcNow.ToString());
            dic2.Add(_LOGINTIME, DateTime.UtcNow.ToString());
            // LoginCount is incremented before the Token field is set; both writes target the same
            // record.
            RedisHelper.HashIncrementSync(_USERID + token.UserId, _LOGINCOUNT);//登录次数
            RedisHelper.SetHashDicSync(_USERID + token.UserId, dic2);
        }
        public void WapAdd(IToken token)
        {
            // The steps are the same as Add, but every read and write goes to the WAP database.
            // First and Delete reach that database only for keys that start with WAP_ or are
            // longer than 32 characters, so keys passed here should match that rule.
            DateTime expireTime = DateTime.UtcNow.AddSeconds(Interval);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(_USERID, token.UserId.ToString());
            dic.Add(_CREATETIME, DateTime.UtcNow.ToString());
            dic.Add(_TIMEOUT, expireTime.Ticks.ToString());
            dic.Add(_LASTTIME, DateTime.UtcNow.ToString());
            RedisHelper.SetHashDicSync(token.Key, dic, ConfigService.RedisWapLoginDbNum);
            RedisHelper.ExpireSync(token.Key, DateTime.UtcNow.AddSeconds(Interval), ConfigService.RedisWapLoginDbNum);
            string oldToken = RedisHelper.GetHashSync(_USERID + token.UserId, _TOKEN, ConfigService.RedisWapLoginDbNum);
            if (!string.IsNullOrEmpty(oldToken) && !oldToken.Equals(token.Key) && oldToken.Length != 64)//删除掉老的token
            {
                RedisHelper.DeleteKeySync(oldToken, ConfigService.RedisWapLoginDbNum);
            }
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add(_TOKEN, token.Key);
            dic2.Add(_LASTTIME, DateTime.UtcNow.ToString());
            dic2.Add(_LOGINTIME, DateTime.UtcNow.ToString());
            RedisHelper.HashIncrementSync(_USERID + token.UserId, _LOGINCOUNT, ConfigService.RedisWapLoginDbNum);//登录次数
            RedisHelper.SetHashDicSync(_USERID + token.UserId, dic2, ConfigService.RedisWapLoginDbNum);
        }

        public void Update(IToken token)
        {
            // Always throws; within this class, tokens are written only by Add, WapAdd and
            // OpenAppAdd.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 过期时间
        /// </summary>
        /// <param name="token"></param>
        /// <param name="StartTime"></param>
        /// <param name="endTime"></param>
        public void OpenAppAdd(IToken token, DateTime StartTime,DateTime endTime)
        {
            // Stores the open-app token in the WAP database with a TTL of Interval seconds. No
            // Timeout field is written, so the TTL alone limits its lifetime.
            string newOpentoken = token.Key;
            Dictionary<string, string> openTokenDic = new Dictionary<string, string>();
            openTokenDic.Add(_USERID, token.UserId.ToString());
            openTokenDic.Add(_CREATETIME, DateTime.UtcNow.ToString());
            // StartTime and EndTime are stored as DateTime.ToString() text, which FirstAppToken
            // parses back.
            openTokenDic.Add(_STARTTIME, StartTime.ToString());
            openTokenDic.Add(_ENDTIME, endTime.ToString());
            openTokenDic.Add(_LASTTIME, DateTime.UtcNow.ToString());
            openTokenDic.Add(_LOGINTIME, DateTime.UtcNow.ToString());
            RedisHelper.SetHashDicSync(newOpentoken, openTokenDic, ConfigService.RedisWapLoginDbNum);
            RedisHelper.ExpireSync(newOpentoken, DateTime.UtcNow.AddSeconds(Interval), ConfigService.RedisWapLoginDbNum);

            // The old open-app token is read before its record is overwritten below. It is deleted
            // when it differs from the new key and is shorter than 64 characters, so longer keys
            // are kept.
            string oldOpenToken = RedisHelper.GetHashSync(_OPEN_USERID + token.UserId, _OPEN_TOKEN, ConfigService.RedisWapLoginDbNum);
            if (!string.IsNullOrEmpty(oldOpenToken) && !oldOpenToken.Equals(newOpentoken) && oldOpenToken.Length<64)//删除掉老的token
            {
                RedisHelper.DeleteKeySync(oldOpenToken, ConfigService.RedisWapLoginDbNum);
            }
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add(_OPEN_TOKEN, newOpentoken);
            dic2.Add(_LASTTIME, DateTime.UtcNow.ToString());
            dic2.Add(_LOGINTIME, DateTime.UtcNow.ToString());
            RedisHelper.HashIncrementSync(_OPEN_USERID + token.UserId, _LOGINCOUNT, ConfigService.RedisWapLoginDbNum);//登录次数
            RedisHelper.SetHashDicSync(_OPEN_USERID + token.UserId, dic2, ConfigService.RedisWapLoginDbNum);
        }

        public void test()
        {
            // Writes a 12-character sample key with UserId 123456 to the WAP database, with a TTL
            // of Interval seconds. First looks for a key like this outside the WAP database.
            string key = "testTokenKey"; 
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(_USERID, "123456");
            RedisHelper.SetHashDicSync(key, dic, ConfigService.RedisWapLoginDbNum);
            RedisHelper.ExpireSync(key, DateTime.UtcNow.AddSeconds(Interval), ConfigService.RedisWapLoginDbNum);

            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            // Setting Timeout to the current ticks marks the stored expiry as already reached
            // while the key itself lives on.
            dic2.Add(_TIMEOUT, DateTime.UtcNow.Ticks.ToString());
            RedisHelper.SetHashDicSync(key, dic2, ConfigService.RedisWapLoginDbNum);
        }
    }
}
