/*
 * Defines the horse record kept by the server and the load bookkeeping that travels with it. Horse
 * holds basic fields plus five detail sections. Assigning Id or a section through its property
 * sets the matching flag in the shared DataLoadState, and IsAllDataLoaded reports true once all
 * six flags are set. The section classes are plain containers whose JSON names are fixed by
 * attributes, and HorseGenetics seeds its discipline and color dictionaries with default entries.
 * HorseFactory writes the whole graph to JSON and reads it back, and its CSV export flattens the
 * sections by fixed dictionary keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HRServer.Models
{
    /// <summary>
    /// Defaults below come from field initializers, which bypass the setters. A freshly constructed
    /// horse therefore already holds empty section objects yet reports every section as not loaded;
    /// only assignment through a property marks a flag.
    /// </summary>
    public class Horse
    {
        // Fields with default values
        private ulong? _id;
        private string _horseName = string.Empty;
        private int? _age;
        private string _gender = string.Empty;
        private string _breed = string.Empty;
        private string _link = string.Empty;
        private string _notes = string.Empty;
        /// <summary>
        /// Takes the construction time. When a saved horse is read and its JSON has no
        /// lastDrawnDate, this construction-time value stays.
        /// </summary>
        private DateTime _lastDrawnDate = DateTime.Now;
        private string _owner = string.Empty;
        private HorseSummary _summary = new HorseSummary();
        private HorseTraining _training = new HorseTraining();
        private HorseGenetics _genetics = new HorseGenetics();
        // A new horse's minimums start as the unset marker -1, so its first results set them
        private HorseAchievements _achievements = new HorseAchievements { MinShowResult = -1, MinCompetitionResult = -1 };
        private HorseHealth _health = new HorseHealth();

        // LoadState instance; written after the sections, so reading a saved horse restores the
        // saved flags over those the section setters mark
        [JsonPropertyOrder(1)]
        public DataLoadState LoadState { get; set; } = new DataLoadState();

        [JsonPropertyName("id")]
        public ulong? Id
        {
            get => _id;
            // Id is the only basic-info property that marks BasicInfoLoaded, so a horse whose
            // other basic fields are filled but whose Id is never assigned still counts as not
            // loaded. Assigning null also marks it. LoadState must be non-null whenever this or
            // any section setter runs, because they write into it.
            set
            {
                _id = value;
                LoadState.BasicInfoLoaded = true;
            }
        }

        [JsonPropertyName("age")]
        public int? Age
        {
            get => _age;
            set
            {
                _age = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        [JsonPropertyName("notes")]
        public string Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        [JsonPropertyName("name")]
        public string HorseName
        {
            get => _horseName;
            set
            {
                _horseName = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        [JsonPropertyName("gender")]
        public string Gender
        {
            get => _gender;
            set
            {
                _gender = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        [JsonPropertyName("breed")]
        public string Breed
        {
            get => _breed;
            set
            {
                _breed = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        [JsonPropertyName("link")]
        public string Link
        {
            get => _link;
            set
            {
                _link = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        [JsonPropertyName("owner")]
        public string Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        [JsonPropertyName("lastDrawnDate")]
        public DateTime LastDrawnDate
        {
            get => _lastDrawnDate;
            set
            {
                _lastDrawnDate = value;
                // Do not change BasicInfoLoaded here since it's already loaded with initialization
            }
        }

        // Properties for the detail sections
        public HorseSummary Summary
        {
            get => _summary;
            // Each section setter marks its flag whatever the value, null included, so the flag
            // means the section was assigned, not that it holds data.
            set
            {
                _summary = value;
                LoadState.SummaryLoaded = true;
            }
        }

        /// <summary>
        /// Sections carry no JsonPropertyName, so their JSON keys are the property names
        /// themselves. With default serializer options these must match case exactly when read
        /// back.
        /// </summary>
        public HorseTraining Training
        {
            get => _training;
            set
            {
                _training = value;
                LoadState.TrainingLoaded = true;
            }
        }

        public HorseGenetics Genetics
        {
            get => _genetics;
            set
            {
                _genetics = value;
                LoadState.GeneticsLoaded = true;
            }
        }

        public HorseAchievements Achievements
        {
            get => _achievements;
            // Assigning a new HorseAchievements replaces the -1 minimums with that object's own
            // values; a plain new HorseAchievements() starts them at 0.
            set
            {
                _achievements = value;
                LoadState.AchievementsLoaded = true;
            }
        }

        public HorseHealth Health
        {
            get => _health;
            set
            {
                _health = value;
                LoadState.HealthLoaded = true;
            }
        }

        // Method to check if all data is loaded
        public bool IsAllDataLoaded()
        {
            // Delegates to LoadState, so the result reflects whatever flags it currently holds,
            // including flags restored from a saved file.
            return LoadState.IsAllDataLoaded();
        }

        // Method to print LoadState with human-readable descriptions
        public void PrintLoadState()
        {
            // Prints only the six Loaded flags; the NeedsRefresh flags are not shown.
            Console.WriteLine("Load State of Horse Data:");
            Console.WriteLine($"- Basic Info Loaded: {LoadState.BasicInfoLoaded}");
            Console.WriteLine($"- Summary Loaded: {LoadState.SummaryLoaded}");
            Console.WriteLine($"- Training Loaded: {LoadState.TrainingLoaded}");
            Console.WriteLine($"- Genetics Loaded: {LoadState.GeneticsLoaded}");
            Console.WriteLine($"- Achievements Loaded: {LoadState.AchievementsLoaded}");
            Console.WriteLine($"- Health Loaded: {LoadState.HealthLoaded}");
        }
    }

    /// <summary>
    /// Holds one Loaded and one NeedsRefresh flag for each part, that is, basic info plus the five
    /// sections; every flag starts false.
    /// </summary>
    public class DataLoadState
    {
        public bool BasicInfoLoaded { get; set; }
        public bool BasicInfoNeedsRefresh { get; set; }

        public bool SummaryLoaded { get; set; }
        public bool SummaryNeedsRefresh { get; set; }

        public bool TrainingLoaded { get; set; }
        public bool TrainingNeedsRefresh { get; set; }

        public bool GeneticsLoaded { get; set; }
        public bool GeneticsNeedsRefresh { get; set; }

        public bool AchievementsLoaded { get; set; }
        public bool AchievementsNeedsRefresh { get; set; }

        public bool HealthLoaded { get; set; }
        public bool HealthNeedsRefresh { get; set; }

        public bool IsAllDataLoaded()
        {
            // Requires all six Loaded flags. NeedsRefresh flags play no part, so a part marked for
            // refresh still counts as loaded.
            return BasicInfoLoaded &&
                SummaryLoaded &&
                TrainingLoaded &&
                GeneticsLoaded &&
                AchievementsLoaded &&
                HealthLoaded;
        }
    }

    public class HorseSummary
    {
        [JsonPropertyName("RelatedIds")]
        public List<string> RelatedIds { get; set; } = new List<string>();

        [JsonPropertyName("Conception")]
        public string Conception { get; set; } = string.Empty;

        [JsonPropertyName("FatherLink")]
        public string FatherLink { get; set; } = string.Empty;

        [JsonPropertyName("FatherName")]
        public string FatherName { get; set; } = string.Empty;

        [JsonPropertyName("UltrasoundGender")]
        public string UltrasoundGender { get; set; } = string.Empty;
    }

    public class HorseTraining
    {
        [JsonPropertyName("Training")]
        public string Training { get; set; } = string.Empty;
    }

    public class HorseGenetics
    {
        [JsonPropertyName("GP")]
        public int GP { get; set; }

        [JsonPropertyName("GeneticPotential")]
        public Dictionary<string, float> GeneticPotential { get; set; } = new Dictionary<string, float>();

        [JsonPropertyName("Disciplines")]
        public Dictionary<string, float> Disciplines { get; set; } = new Dictionary<string, float>()
    {
        { "Dressage", 0.0f },
        { "Driving", 0.0f },
        { "Endurance", 0.0f },
        { "Eventing", 0.0f },
        { "Flat Racing", 0.0f },
        { "Show Jumping", 0.0f },
        { "Western Reining", 0.0f }
    };

        [JsonPropertyName("Colors")]
        public Dictionary<string, string> Colors { get; set; } = new Dictionary<string, string>()
    {
        { "Extension", "?/?" },
        { "Agouti", "?/?" },
        { "Grey", "?/?" },
        { "Creampearl", "?/?" },
        { "Dun", "?/?" },
        { "Champagne", "?/?" },
        { "Silver", "?/?" },
        { "Mushroom", "?/?" },
        { "Frame", "?/?" },
        { "Appaloosa", "?/?" },
        { "PATN1", "?/?" },
        { "MITF", "?/?" },
        { "SW2", "?/?" },
        { "KIT", "?/?" },
        { "RAB", "?/?" },
        { "Seal", "?/?" },
        { "Flaxen", "?/?" },
        { "Sooty", "?/?" },
        { "Pangare", "?/?" },
        { "Sabino", "?/?" },
        { "Custom", "" }
    };
    }

    public class HorseAchievements
    {
        [JsonPropertyName("MaxShowResult")]
        public double MaxShowResult { get; set; }

        [JsonPropertyName("MinShowResult")]
        public double MinShowResult { get; set; }

        [JsonPropertyName("MaxCompetitionResult")]
        public double MaxCompetitionResult { get; set; }

        [JsonPropertyName("MinCompetitionResult")]
        public double MinCompetitionResult { get; set; }

        [JsonPropertyName("ShowResults")]
        public List<double> ShowResults { get; set; } = new List<double>();

        [JsonPropertyName("Conformation")]
        public Dictionary<string, string> Conformation { get; set; } = new Dictionary<string, string>();

        [JsonPropertyName("ShortConformation")]
        public string ShortConformation { get; set; } = string.Empty;
    }

    public class HorseHealth
    {
        [JsonPropertyName("Health")]
        public Dictionary<string, string> Health { get; set; } = new Dictionary<string, string>();
    }
}
