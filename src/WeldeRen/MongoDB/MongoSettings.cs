/*
 * Holds connection settings as a Unity asset and builds a database handle from them, putting the
 * password field in place of the url's "<password>" token.
 */
using MongoDB.Driver;
using UnityEngine;

namespace WeldeRen.MongoDB
{
    [CreateAssetMenu(fileName = "MongoSettings", menuName = "WeldeRen/Mongo/MongoSettings")]
    public class MongoSettings : ScriptableObject
    {
        [SerializeField] private string password;
        [SerializeField] private string url;
        [SerializeField] private string databaseName;

        public IMongoDatabase ReturnDatabase(string overrideDatabaseName)
        {
            return new MongoClient(url.Replace("<password>", password)).GetDatabase(ReturnDatabaseName(overrideDatabaseName));
        }

        private string ReturnDatabaseName(string overrideDatabaseName)
        {
            // The configured databaseName wins; the override name is used only when databaseName
            // is null or empty.
            return string.IsNullOrEmpty(databaseName) ? overrideDatabaseName : databaseName;
        }
    }
}
