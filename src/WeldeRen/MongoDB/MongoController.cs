/*
 * Wraps MongoDB access in static calls on a singleton that persists across scenes. Every call goes
 * through ReturnCollection, which asks the serialized MongoSettings asset for a database, passing
 * any override name set with SetOverrideDatabaseName. Documents are then read, deleted or upserted
 * using a single filter where the key field equals the given value. Awake must have assigned
 * Instance before any static method runs.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;

namespace WeldeRen.MongoDB
{
    public class MongoController : MonoBehaviour
    {
        #region Variables

        [Header("Mongo Settings")] [SerializeField]
        private MongoSettings mongoSettings;

        public static MongoController Instance;

        private string _overrideDatabaseName;

        #endregion

        #region Main

        /// <summary>
        /// A newer controller takes over from an existing one: the old instance's GameObject is
        /// destroyed, and the new one survives scene loads.
        /// </summary>
        private void Awake()
        {
            if (Instance)
            {
                Destroy(Instance.gameObject);
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        #endregion

        public static void SetOverrideDatabaseName(string overrideDatabaseName)
        {
            Instance._overrideDatabaseName = overrideDatabaseName;
        }

        public static IMongoCollection<BsonDocument> ReturnCollection(string collectionName)
        {
            return Instance.mongoSettings.ReturnDatabase(Instance._overrideDatabaseName)
                .GetCollection<BsonDocument>(collectionName);
        }

        public static List<BsonDocument> ReturnDocuments(string collectionName)
        {
            return ReturnCollection(collectionName).Find(_ => true).ToList();
        }

        /// <summary>
        /// Returns the first document whose key field equals value, or null when no document
        /// matches.
        /// </summary>
        public static BsonDocument LoadDocument(string collectionName, string key, string value)
        {
            var coll = ReturnCollection(collectionName);

            var filter = Builders<BsonDocument>.Filter.Eq(key, value);

            var matches = coll.Find(filter);

            if (matches.CountDocuments() > 0)
            {
                return matches.First();
            }

            return null;
        }

        public static void DeleteDocument(string collectionName, string key, string value, bool deleteAll)
        {
            var filter = Builders<BsonDocument>.Filter.Eq(key, value);

            // With deleteAll, DeleteMany removes every match; otherwise only the first match is
            // removed.
            if (deleteAll)
            {
                ReturnCollection(collectionName).DeleteMany(filter);
            }
            else
            {
                ReturnCollection(collectionName).DeleteOne(filter);
            }
        }

        public static void SaveDocument(string collectionName, string key, string value, BsonDocument bsonDocument)
        {
            var coll = ReturnCollection(collectionName);

            var filter = Builders<BsonDocument>.Filter.Eq(key, value);

            // Acts as an upsert: with no match the document is inserted, otherwise ReplaceOne
            // swaps the first match for bsonDocument. The document is stored as given, so the same
            // key finds it again only if it carries that key and value.
            if (coll.Find(filter).FirstOrDefault() == null)
            {
                coll.InsertOne(bsonDocument);
            }
            else
            {
                coll.ReplaceOne(filter, bsonDocument);
            }
        }
    }
}
