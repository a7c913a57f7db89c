/*
 * Keeps every horse in one in-memory dictionary keyed by Id and persists it to disk. Lookups,
 * inserts and deletes each take HorseLock around a single dictionary operation. SaveHorsesToFile,
 * under that lock, writes the whole dictionary as indented JSON and then calls SaveToCsv, which
 * flattens each horse into one CSV row by fixed keys. Only the JSON file is read back:
 * LoadHorsesFromFile replaces the dictionary with its contents, so it belongs before requests add
 * horses.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using System.Text.Json;
using System.Collections.Generic;

namespace HRServer.Models
{
    /// <summary>
    /// Process-wide store keyed by horse Id; concurrent requests reach the dictionary and the
    /// data files one at a time through HorseLock.
    /// </summary>
    public static class HorseFactory
    {
        // Path to the horse data files (relative path without extension)
        public static string HorseDataPath = "horses";
        // In-memory data store
        private static Dictionary<ulong, Horse> Horses = new Dictionary<ulong, Horse>();
        // Guards Horses and the data files against concurrent requests
        private static readonly object HorseLock = new object();

        // Get a horse by ID
        public static Horse? GetHorse(ulong id)
        {
            lock (HorseLock)
            {
                // Returns the stored instance itself, not a copy, so changes made through it show
                // up in the store and in the next save. Returns null when the Id is absent.
                return Horses.TryGetValue(id, out var horse) ? horse : null;
            }
        }

        // Add or update a horse
        public static void AddOrUpdateHorse(Horse horse)
        {
            // The check runs before taking the lock, so a rejected horse never touches the store.
            if (horse == null || horse.Id == null)
            {
                throw new ArgumentNullException(nameof(horse), "Horse or its ID cannot be null.");
            }

            // Add or update the horse in the dictionary
            lock (HorseLock)
            {
                // Indexer assignment inserts a new Id or overwrites the existing entry, so the
                // last horse stored under an Id wins; the entry is the caller's own object.
                Horses[horse.Id.Value] = horse;
            }
        }

        // Delete a horse
        public static void DeleteHorse(ulong id)
        {
            lock (HorseLock)
            {
                // Removing an Id that is not present does nothing.
                Horses.Remove(id);
            }
        }

        // Get all horses
        public static IReadOnlyDictionary<ulong, Horse> GetAllHorses()
        {
            // Hands out the live store rather than a snapshot; SaveToCsv relies on it while
            // SaveHorsesToFile already holds HorseLock.
            return Horses;
        }

        // Save horses to both JSON and CSV
        public static void SaveHorsesToFile()
        {
            lock (HorseLock)
            {
                // Save to JSON
                var options = new JsonSerializerOptions { WriteIndented = true };
                // Dictionary keys are written as JSON property names holding the Id as text, which
                // LoadHorsesFromFile parses back into ulong keys. With no naming policy,
                // attributed properties use their given names and the rest keep their property
                // names; each horse's LoadState comes after its other properties.
                var json = JsonSerializer.Serialize(Horses, options);
                // Overwrites any previous file in full.
                File.WriteAllText(HorseDataPath + ".json", json);

                // Save to CSV
                SaveToCsv();
            }
        }

        // Save to CSV with additional properties flattened into columns
        private static void SaveToCsv()
        {
            // StreamWriter truncates an existing file. Disposing csv and then writer at the end of
            // the using blocks flushes the rows to disk.
            using (var writer = new StreamWriter(HorseDataPath + ".csv"))
            using (var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = ",",
                Escape = '"',
            }))
            {
                // Each horse becomes one row of an anonymous type, and CsvHelper takes the header
                // and column order from the member order here, so reordering members reorders the
                // columns. Missing float keys give 0, while missing string keys or related ids
                // give null and are written as empty fields. For example, RelatedIds ["a"] writes
                // a in RelatedId1 and leaves RelatedId2 empty.
                var records = GetAllHorses().Select(horse => new
                {
                    // Horse Information
                    horse.Value.Id,
                    horse.Value.HorseName,
                    horse.Value.Age,
                    horse.Value.Gender,
                    horse.Value.Breed,
                    horse.Value.Notes,
                    horse.Value.Link,
                    horse.Value.Owner,
                    horse.Value.LastDrawnDate,

                    // Summary Information
                    horse.Value.Summary.FatherName,
                    horse.Value.Summary.FatherLink,
                    horse.Value.Summary.Conception,
                    horse.Value.Summary.UltrasoundGender,
                    RelatedId1 = horse.Value.Summary.RelatedIds.ElementAtOrDefault(0),
                    RelatedId2 = horse.Value.Summary.RelatedIds.ElementAtOrDefault(1),

                    // Training Information
                    horse.Value.Training.Training,

                    // Genetics Information
                    horse.Value.Genetics.GP,
                    Acceleration = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Acceleration"),
                    Agility = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Agility"),
                    Balance = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Balance"),
                    Bascule = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Bascule"),
                    PullingPower = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Pulling power"),
                    Speed = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Speed"),
                    Sprint = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Sprint"),
                    Stamina = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Stamina"),
                    Strength = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Strength"),
                    Surefootedness = horse.Value.Genetics.GeneticPotential.GetValueOrDefault("Surefootedness"),

                    Dressage = horse.Value.Genetics.Disciplines.GetValueOrDefault("Dressage"),
                    Driving = horse.Value.Genetics.Disciplines.GetValueOrDefault("Driving"),
                    Endurance = horse.Value.Genetics.Disciplines.GetValueOrDefault("Endurance"),
                    Eventing = horse.Value.Genetics.Disciplines.GetValueOrDefault("Eventing"),
                    FlatRacing = horse.Value.Genetics.Disciplines.GetValueOrDefault("Flat Racing"),
                    ShowJumping = horse.Value.Genetics.Disciplines.GetValueOrDefault("Show Jumping"),
                    WesternReining = horse.Value.Genetics.Disciplines.GetValueOrDefault("Western Reining"),

                    Extension = horse.Value.Genetics.Colors.GetValueOrDefault("Extension"),
                    Agouti = horse.Value.Genetics.Colors.GetValueOrDefault("Agouti"),
                    Grey = horse.Value.Genetics.Colors.GetValueOrDefault("Grey"),
                    Creampearl = horse.Value.Genetics.Colors.GetValueOrDefault("Creampearl"),
                    Dun = horse.Value.Genetics.Colors.GetValueOrDefault("Dun"),
                    Champagne = horse.Value.Genetics.Colors.GetValueOrDefault("Champagne"),
                    Silver = horse.Value.Genetics.Colors.GetValueOrDefault("Silver"),
                    Mushroom = horse.Value.Genetics.Colors.GetValueOrDefault("Mushroom"),
                    Frame = horse.Value.Genetics.Colors.GetValueOrDefault("Frame"),
                    Appaloosa = horse.Value.Genetics.Colors.GetValueOrDefault("Appaloosa"),
                    PATN1 = horse.Value.Genetics.Colors.GetValueOrDefault("PATN1"),
                    MITF = horse.Value.Genetics.Colors.GetValueOrDefault("MITF"),
                    SW2 = horse.Value.Genetics.Colors.GetValueOrDefault("SW2"),
                    KIT = horse.Value.Genetics.Colors.GetValueOrDefault("KIT"),
                    RAB = horse.Value.Genetics.Colors.GetValueOrDefault("RAB"),
                    Seal = horse.Value.Genetics.Colors.GetValueOrDefault("Seal"),
                    Flaxen = horse.Value.Genetics.Colors.GetValueOrDefault("Flaxen"),
                    Sooty = horse.Value.Genetics.Colors.GetValueOrDefault("Sooty"),
                    Pangare = horse.Value.Genetics.Colors.GetValueOrDefault("Pangare"),
                    Sabino = horse.Value.Genetics.Colors.GetValueOrDefault("Sabino"),
                    Custom = horse.Value.Genetics.Colors.GetValueOrDefault("Custom"),

                    // Achievements Information
                    horse.Value.Achievements.MaxShowResult,
                    horse.Value.Achievements.MinShowResult,
                    horse.Value.Achievements.MaxCompetitionResult,
                    horse.Value.Achievements.MinCompetitionResult,
                    horse.Value.Achievements.ShortConformation,
                    Walk = horse.Value.Achievements.Conformation.GetValueOrDefault("Walk"),
                    Trot = horse.Value.Achievements.Conformation.GetValueOrDefault("Trot"),
                    Canter = horse.Value.Achievements.Conformation.GetValueOrDefault("Canter"),
                    Gallop = horse.Value.Achievements.Conformation.GetValueOrDefault("Gallop"),
                    Posture = horse.Value.Achievements.Conformation.GetValueOrDefault("Posture"),

                    // Health Information
                    Fertility = horse.Value.Health.Health.GetValueOrDefault("Fertility"),
                    ColicResistance = horse.Value.Health.Health.GetValueOrDefault("Colic resistance"),
                    HoofQuality = horse.Value.Health.Health.GetValueOrDefault("Hoof quality"),
                    BackProblems = horse.Value.Health.Health.GetValueOrDefault("Back problems"),
                    RespiratoryDisease = horse.Value.Health.Health.GetValueOrDefault("Respiratory disease"),
                    LamenessResistance = horse.Value.Health.Health.GetValueOrDefault("Resistance to lameness")
                });

                // WriteRecords enumerates the query here, reading each horse while the caller's
                // lock is held.
                csv.WriteRecords(records);
            }
        }

        // Load horses from JSON
        public static void LoadHorsesFromFile()
        {
            // A missing file leaves the current store as it is, so a first run starts empty.
            if (!File.Exists(HorseDataPath + ".json"))
            {
                return;
            }

            lock (HorseLock)
            {
                var json = File.ReadAllText(HorseDataPath + ".json");
                // Replaces the entire dictionary instead of merging, so horses added before the
                // load are dropped. Each horse's section setters mark their flags as the JSON is
                // read, and the saved LoadState, written last in each horse, then replaces those
                // flags.
                Horses = JsonSerializer.Deserialize<Dictionary<ulong, Horse>>(json);
            }
        }
    }
}
