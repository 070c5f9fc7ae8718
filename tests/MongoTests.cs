/*
 * Checks MongoController's static save, load, list and delete calls against a MongoServer.Server
 * started for each test. Results are read back through a separate MongoClient, so the checks don't
 * rely on the code under test. Start fills a MongoSettings asset and a new MongoController by
 * field name before any call, and the controller reaches the server through those settings. Each
 * test disposes its server with using. Seed always writes to the "main" database.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;
using WeldeRen.MongoDB;
using Xunit;

namespace Tests
{
    /// <summary>MongoController's jobs against the in-memory server replacement on a free loopback port.</summary>
    public class MongoTests : World
    {
        [Fact]
        public void SaveDocumentInsertsWhenNothingMatchesAndOtherwiseReplacesTheMatch()
        {
            using MongoServer.Server server = Start("main");
            var first = new BsonDocument { { "name", "ann" }, { "score", 1 } };

            // Each call matches on one field and value; the third call matches ann's existing
            // record.
            MongoController.SaveDocument("players", "name", "ann", first);
            MongoController.SaveDocument("players", "name", "bob", new BsonDocument { { "name", "bob" }, { "score", 2 } });
            MongoController.SaveDocument("players", "name", "ann", new BsonDocument { { "name", "ann" }, { "score", 5 } });

            List<BsonDocument> stored = Collection(server, "main", "players").Find(_ => true).ToList();
            Assert.Equal("ann bob", Names(stored));
            // first gains an _id when it is inserted, and the replacement keeps that _id, so ann
            // is updated in place and stays ahead of bob.
            Assert.Equal(first["_id"], stored[0]["_id"]);
            Assert.Equal(5, stored[0]["score"].AsInt32);
            Assert.Equal(2, stored[1]["score"].AsInt32);
        }

        [Fact]
        public void LoadDocumentReturnsTheMatchOrNullWhenNoneMatches()
        {
            using MongoServer.Server server = Start("main");
            Seed(server, "players", Doc("ann", "red"), Doc("bob", "blue"));

            // Any field can serve as the match, here team "blue" finding bob; no match returns
            // null.
            Assert.Equal("bob", MongoController.LoadDocument("players", "team", "blue")["name"].AsString);
            Assert.Null(MongoController.LoadDocument("players", "name", "cid"));
        }

        [Fact]
        public void ReturnDocumentsReturnsEveryDocumentOfThatCollectionOnly()
        {
            using MongoServer.Server server = Start("main");
            Seed(server, "players", Doc("ann", "red"), Doc("bob", "blue"));
            Seed(server, "teams", Doc("red", "red"));

            Assert.Equal("ann bob", Names(MongoController.ReturnDocuments("players")));
            // Only the named collection is read, and a collection that was never written yields an
            // empty result.
            Assert.Empty(MongoController.ReturnDocuments("scores"));
        }

        [Fact]
        public void DeleteDocumentRemovesTheFirstMatchOrWithDeleteAllEveryMatch()
        {
            using MongoServer.Server server = Start("main");
            Seed(server, "players", Doc("ann", "red"), Doc("bob", "red"), Doc("cid", "blue"), Doc("dan", "red"));

            // Without deleteAll, only the first red document, ann, is removed; with it, both bob
            // and dan go.
            MongoController.DeleteDocument("players", "team", "red", false);
            Assert.Equal("bob cid dan", Names(MongoController.ReturnDocuments("players")));

            MongoController.DeleteDocument("players", "team", "red", true);
            Assert.Equal("cid", Names(MongoController.ReturnDocuments("players")));
        }

        [Theory]
        [InlineData("main", "main", "other")]
        [InlineData("", "other", "main")]
        public void SetOverrideDatabaseNamePicksTheDatabaseOnlyWhenTheSettingsHaveNone(string databaseName, string used, string unused)
        {
            using MongoServer.Server server = Start(databaseName);

            // The override takes effect only when the settings name is empty: "main" ignores
            // "other", while "" uses it.
            MongoController.SetOverrideDatabaseName("other");
            MongoController.SaveDocument("players", "name", "ann", Doc("ann", "red"));

            Assert.Equal("ann", Names(Collection(server, used, "players").Find(_ => true).ToList()));
            Assert.Empty(Collection(server, unused, "players").Find(_ => true).ToList());
        }

        /// <summary>
        /// Starts a server and wakes a controller whose settings reach it through the url's &lt;password&gt;
        /// placeholder (the replacement has no login, so the port stands in for the password).
        /// </summary>
        private static MongoServer.Server Start(string databaseName)
        {
            // Port 0 lets the server pick a free port, which is then read back from Port.
            var server = new MongoServer.Server(0);
            server.Start();
            var settings = ScriptableObject.CreateInstance<MongoSettings>();
            Scenes.Set(settings, "url", "mongodb://127.0.0.1:<password>");
            Scenes.Set(settings, "password", server.Port.ToString());
            Scenes.Set(settings, "databaseName", databaseName);
            // The settings are complete before they are handed to the new controller.
            Scenes.Set(new GameObject("Mongo").AddComponent<MongoController>(), "mongoSettings", settings);
            return server;
        }

        /// <summary>The server's collection through a plain client, not through the code under test.</summary>
        private static IMongoCollection<BsonDocument> Collection(MongoServer.Server server, string database, string collection) =>
            new MongoClient("mongodb://127.0.0.1:" + server.Port).GetDatabase(database).GetCollection<BsonDocument>(collection);

        private static void Seed(MongoServer.Server server, string collection, params BsonDocument[] documents) =>
            Collection(server, "main", collection).InsertMany(documents);

        private static BsonDocument Doc(string name, string team) => new() { { "name", name }, { "team", team } };

        /// <summary>
        /// Names are joined in enumeration order, for example "ann bob".
        /// </summary>
        private static string Names(IEnumerable<BsonDocument> documents) => string.Join(" ", documents.Select(d => d["name"].AsString));
    }
}
