/*
 * Integration tests that run the real program in memory through WebApplicationFactory and drive
 * its horse HTTP API with JSON requests. ServiceFixture clears the data files beside the test
 * binaries, starts one host and hands its single HttpClient to every test in the "Service"
 * collection. Tests write a horse through updateHorse/{id}/{section} and read it back through
 * getHorse, both over HTTP and straight from the static HorseFactory. They check how each section
 * replaces or merges stored values, the achievement range rules, the load-state flags, deletion,
 * the files written on each save, reloading on a fresh host, and the Swagger listing.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using HRServer.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace HRServer.Tests
{
    /// <summary>
    /// Starts the real program once, from no data file; HorseFactory is static, so every test
    /// shares this one collection and uses its own horse ids.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// HorseDataPath is used as a stem with the extension appended, so one call gives the .json
        /// path and another the .csv path, both under the test output directory.
        /// </summary>
        public static string DataFile(string extension) => Path.Combine(AppContext.BaseDirectory, HorseFactory.HorseDataPath + extension);

        public WebApplicationFactory<Program> Factory { get; }
        public HttpClient Client { get; }

        public ServiceFixture()
        {
            // File.Delete does not throw when the file is absent, and both deletes come before the
            // factory so nothing from an earlier run is on disk when the host starts.
            File.Delete(DataFile(".json"));
            File.Delete(DataFile(".csv"));
            // The factory builds the host lazily; CreateClient starts it and returns a client
            // wired to the in-memory server, with no real port.
            Factory = new WebApplicationFactory<Program>();
            Client = Factory.CreateClient();
        }

        public void Dispose()
        {
            Factory.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one ServiceFixture for every class marked [Collection("Service")] and runs
    /// those tests one after another, which keeps the file and count checks below stable.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    [Collection("Service")]
    public class HorseApiTests(ServiceFixture fixture)
    {
        private readonly HttpClient _client = fixture.Client;

        /// <summary>
        /// Asserts 200 before parsing, so a failing request reports its status code rather than a
        /// JSON error; the body is the updated horse.
        /// </summary>
        private async Task<JsonElement> Post(string path, object body)
        {
            HttpResponseMessage response = await _client.PostAsJsonAsync(path, body);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        /// <summary>
        /// GetFromJsonAsync throws on a non-success status, so callers only ever see a parsed body.
        /// </summary>
        private async Task<JsonElement> Get(string path)
        {
            return await _client.GetFromJsonAsync<JsonElement>(path);
        }

        /// <summary>
        /// kind is spliced into the property names, e.g. "Show" reads MinShowResult and
        /// MaxShowResult, giving a tuple that can be compared with (3.0, 5.0).
        /// </summary>
        private static (double Min, double Max) Range(JsonElement achievements, string kind)
        {
            return (achievements.GetProperty("Min" + kind + "Result").GetDouble(), achievements.GetProperty("Max" + kind + "Result").GetDouble());
        }

        [Fact]
        public async Task Ping_AnswersPong()
        {
            Assert.Equal("pong", await _client.GetStringAsync("/api/ping"));
        }

        [Fact]
        public async Task BasicData_CreatesHorseCopiesFieldsAndNotesReadBack()
        {
            // Top-level fields are camelCase here, while the section bodies in later tests use
            // PascalCase names.
            JsonElement horse = await Post("/api/updateHorse/101/BasicData", new { name = "Star", age = 4, gender = "Mare", breed = "Arab", link = "l", owner = "o", notes = "quick" });

            Assert.Equal(101UL, horse.GetProperty("id").GetUInt64());
            Assert.Equal("Star", horse.GetProperty("name").GetString());
            Assert.Equal(4, horse.GetProperty("age").GetInt32());
            Assert.True(horse.GetProperty("loadState").GetProperty("basicInfoLoaded").GetBoolean());
            // Notes come back as a raw string, not as JSON.
            Assert.Equal("quick", await _client.GetStringAsync("/api/getHorse/101/Notes"));
        }

        [Fact]
        public async Task Summary_Training_Health_ReplaceTheirSection()
        {
            // This first Summary post only seeds RelatedIds, so the next post can show that it is
            // dropped.
            await Post("/api/updateHorse/102/Summary", new { FatherName = "Old", RelatedIds = new[] { "1", "2" } });
            await Post("/api/updateHorse/102/Summary", new { FatherName = "Dad", UltrasoundGender = "Colt" });
            await Post("/api/updateHorse/102/Training", new { Training = "Dressage 10" });
            JsonElement horse = await Post("/api/updateHorse/102/Health", new { Health = new Dictionary<string, string> { ["Fertility"] = "Good" } });

            JsonElement summary = horse.GetProperty("summary");
            Assert.Equal("Dad", summary.GetProperty("FatherName").GetString());
            Assert.Equal("Colt", summary.GetProperty("UltrasoundGender").GetString());
            // The second Summary post omitted RelatedIds, yet the array is empty rather than kept,
            // so the whole section was replaced and not merged.
            Assert.Equal(0, summary.GetProperty("RelatedIds").GetArrayLength());
            Assert.Equal("Dressage 10", horse.GetProperty("training").GetProperty("Training").GetString());
            Assert.Equal("Good", horse.GetProperty("health").GetProperty("Health").GetProperty("Fertility").GetString());
            JsonElement state = await Get("/api/getHorse/102/LoadState");
            Assert.True(state.GetProperty("summaryLoaded").GetBoolean() && state.GetProperty("trainingLoaded").GetBoolean() && state.GetProperty("healthLoaded").GetBoolean());
        }

        [Fact]
        public async Task Genetics_MergesColoursKeyByKeyAndBlanksCustomWhenNotSent()
        {
            // Custom and Extension are only sent here; the second post shows which of them
            // survive.
            await Post("/api/updateHorse/103/Genetics", new { GP = 5, Colors = new Dictionary<string, string> { ["Extension"] = "E/e", ["Custom"] = "Blue" } });
            JsonElement horse = await Post("/api/updateHorse/103/Genetics", new { GP = 7, Disciplines = new Dictionary<string, float> { ["Dressage"] = 3 }, Colors = new Dictionary<string, string> { ["Agouti"] = "A/a" } });

            Assert.Equal(7, horse.GetProperty("genetics").GetProperty("GP").GetInt32());
            Assert.Equal(1, horse.GetProperty("genetics").GetProperty("Disciplines").EnumerateObject().Count());
            Dictionary<string, string>? colors = await _client.GetFromJsonAsync<Dictionary<string, string>>("/api/getHorse/103/Colors");
            // Extension survives from the first post and Agouti is added, while Custom, which the
            // second post left out, is kept as an empty string rather than removed.
            Assert.Equal(new Dictionary<string, string> { ["Extension"] = "E/e", ["Agouti"] = "A/a", ["Custom"] = "" }, colors);
        }

        [Fact]
        public async Task Achievements_ShowRangeTreatsMinusOneAsUnsetAndKeepsMinWithinWindow()
        {
            // No show result: the request is stored as sent, leaving -1 as the stored minimum.
            await Post("/api/updateHorse/104/Achievements", new { MaxShowResult = -1, MinShowResult = -1 });
            // The stored minimum -1 counts as unset, so the sent 3 is taken as the minimum.
            JsonElement a = (await Post("/api/updateHorse/104/Achievements", new { ShowResults = new[] { 5.0 }, MaxShowResult = 5, MinShowResult = 3 })).GetProperty("achievements");
            Assert.Equal(3, a.GetProperty("MinShowResult").GetDouble());
            // A sent minimum of -1 keeps the stored 3, and the stored maximum 5 beats the sent 4.
            a = (await Post("/api/updateHorse/104/Achievements", new { ShowResults = new[] { 4.0 }, MaxShowResult = 4, MinShowResult = -1 })).GetProperty("achievements");
            Assert.Equal((3.0, 5.0), Range(a, "Show"));
            // The lower minimum 2 wins and the maximum stays at 5.
            a = (await Post("/api/updateHorse/104/Achievements", new { ShowResults = new[] { 4.5 }, MaxShowResult = 4.5, MinShowResult = 2 })).GetProperty("achievements");
            Assert.Equal((2.0, 5.0), Range(a, "Show"));
            // The merged minimum 2 lies more than 6.928 below the new maximum 20, so the expected
            // minimum is 20 - 6.928 = 13.072 and not 2 or the sent 19.
            a = (await Post("/api/updateHorse/104/Achievements", new { ShowResults = new[] { 20.0 }, MaxShowResult = 20, MinShowResult = 19 })).GetProperty("achievements");
            // The third argument compares the doubles rounded to 9 decimal places, absorbing
            // floating-point error in the subtraction.
            Assert.Equal(20 - 6.928, a.GetProperty("MinShowResult").GetDouble(), 9);
            Assert.Equal(20, a.GetProperty("MaxShowResult").GetDouble());
        }

        [Fact]
        public async Task Achievements_CompetitionRangeMergesWithStored()
        {
            // A new horse: its stored minimum is unset and must not win the Min.
            JsonElement a = (await Post("/api/updateHorse/105/Achievements", new { MaxCompetitionResult = 5, MinCompetitionResult = 3 })).GetProperty("achievements");
            Assert.Equal((3.0, 5.0), Range(a, "Competition"));
            a = (await Post("/api/updateHorse/105/Achievements", new { MaxCompetitionResult = 4, MinCompetitionResult = 2 })).GetProperty("achievements");
            Assert.Equal((2.0, 5.0), Range(a, "Competition"));
        }

        [Fact]
        public async Task GetHorse_ReturnsStoredHorse()
        {
            // 3000000000 is above Int32.MaxValue (2147483647), so the id must round-trip without
            // being cut to 32 bits.
            await Post("/api/updateHorse/3000000000/BasicData", new { name = "Big" });
            Assert.Equal("Big", (await Get("/api/getHorse/3000000000")).GetProperty("name").GetString());
            // A negative id is expected to get 400 instead of an empty horse.
            Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync("/api/getHorse/-5")).StatusCode);
        }

        [Fact]
        public async Task UnknownId_ReadsAnswerEmpty()
        {
            // Id 999 is never written, but the read still answers with an object whose id is null,
            // not an error.
            JsonElement horse = await Get("/api/getHorse/999");
            Assert.Equal(JsonValueKind.Null, horse.GetProperty("id").ValueKind);
            JsonElement state = await Get("/api/getHorse/999/LoadState");
            Assert.All(state.EnumerateObject(), p => Assert.False(p.Value.GetBoolean()));
            Assert.Empty((await Get("/api/getHorse/999/Colors")).EnumerateObject());
            Assert.Equal("", await _client.GetStringAsync("/api/getHorse/999/Notes"));
            // Checked after the reads above, this shows that reading an unknown id does not create
            // a horse.
            Assert.Null(HorseFactory.GetHorse(999));
        }

        [Fact]
        public async Task LoadState_FlagsAchievementsForRefreshWhenDrawnOverADayAgo()
        {
            await Post("/api/updateHorse/107/BasicData", new { name = "Fresh" });
            Assert.False((await Get("/api/getHorse/107/LoadState")).GetProperty("achievementsNeedsRefresh").GetBoolean());

            // The test shares the process with the host, so it can age the stored horse directly;
            // two days is past the one-day threshold the test name gives.
            HorseFactory.GetHorse(107)!.LastDrawnDate = DateTime.Now.AddDays(-2);
            JsonElement state = await Get("/api/getHorse/107/LoadState");
            Assert.True(state.GetProperty("achievementsNeedsRefresh").GetBoolean());
            Assert.True(state.GetProperty("basicInfoLoaded").GetBoolean());
        }

        [Fact]
        public async Task Delete_RemovesHorseAndUnknownIdAnswersOk()
        {
            await Post("/api/updateHorse/108/BasicData", new { name = "Gone" });
            Assert.Equal(HttpStatusCode.OK, (await _client.DeleteAsync("/api/deleteHorse/108")).StatusCode);
            Assert.Null(HorseFactory.GetHorse(108));
            // Searching for the quoted key shows that the delete also rewrote the JSON file.
            Assert.DoesNotContain("\"108\"", File.ReadAllText(ServiceFixture.DataFile(".json")));
            // Deleting an id that is already gone still answers 200.
            Assert.Equal(HttpStatusCode.OK, (await _client.DeleteAsync("/api/deleteHorse/108")).StatusCode);
        }

        [Fact]
        public async Task Restart_ReadsBackSavedHorsesAndCsvHasHeaderAndOneRowAHorse()
        {
            // The comma and the quotes in the notes make the CSV writer quote the field.
            await Post("/api/updateHorse/109/BasicData", new { name = "Kept", notes = "a, \"b\"" });
            string[] csv = File.ReadAllLines(ServiceFixture.DataFile(".csv"));
            Assert.StartsWith("Id,HorseName,Age,", csv[0]);
            Assert.Equal(HorseFactory.GetAllHorses().Count + 1, csv.Length);
            // The quoted field follows the usual CSV rule: wrapped in quotes, with inner quotes
            // doubled; the empty fields are values never sent.
            Assert.Contains(csv, row => row.StartsWith("109,Kept,,,,\"a, \"\"b\"\"\",,,"));

            // Concurrent saves: every request answers and the file holds every horse.
            HttpResponseMessage[] responses = await Task.WhenAll(Enumerable.Range(200, 40).Select(i => _client.PostAsJsonAsync($"/api/updateHorse/{i}/BasicData", new { name = "C" })));
            Assert.All(responses, r => Assert.Equal(HttpStatusCode.OK, r.StatusCode));
            // The JSON file is one object keyed by id, so its key count must match the in-memory
            // count after the 40 parallel saves of ids 200 to 239.
            Assert.Equal(HorseFactory.GetAllHorses().Count, JsonDocument.Parse(File.ReadAllText(ServiceFixture.DataFile(".json"))).RootElement.EnumerateObject().Count());

            // Dropped from memory only: a restart must bring it back from horses.json.
            HorseFactory.DeleteHorse(109);
            using WebApplicationFactory<Program> restarted = new WebApplicationFactory<Program>();
            // The second host is built in the same process, and the horse is found only because
            // the saved JSON file is read back on startup.
            JsonElement horse = await restarted.CreateClient().GetFromJsonAsync<JsonElement>("/api/getHorse/109");
            Assert.Equal("a, \"b\"", horse.GetProperty("notes").GetString());
            // Only basic data was ever posted for 109, so the reloaded horse reports its summary
            // as not loaded.
            Assert.False(horse.GetProperty("loadState").GetProperty("summaryLoaded").GetBoolean());
        }

        [Fact]
        public async Task Swagger_ListsTheRoutes()
        {
            Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync("/swagger/index.html")).StatusCode);
            string spec = await _client.GetStringAsync("/swagger/v1/swagger.json");
            // The spec lists route templates with {id} placeholders, not concrete ids.
            Assert.Contains("/api/updateHorse/{id}/Achievements", spec);
            Assert.Contains("/api/deleteHorse/{id}", spec);
        }
    }
}
