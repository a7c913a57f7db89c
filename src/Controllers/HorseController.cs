/*
 * Serves HTTP endpoints that read and update horse records kept by HorseFactory, which the
 * controller reaches through static calls. Each section of a horse (basic data, summary, training,
 * health, genetics, achievements) is posted on its own. Every write action looks the horse up by
 * id, creates and registers a blank Horse with that id if none exists, overwrites or merges the
 * posted section, then calls HorseFactory.SaveHorsesToFile before returning the whole horse. Read
 * actions never create a record; for an unknown id they return empty defaults.
 */
using Microsoft.AspNetCore.Mvc;
using HRServer.Models;

// Suppress CS1591 warning (Missing XML comment for publicly visible type or member)
#pragma warning disable CS1591

namespace HRServer.Controllers
{
    [ApiController]
    public class HorseController(ILogger<HorseController> logger) : ControllerBase
    {
        private readonly ILogger<HorseController> _logger = logger;

        [HttpGet("/api/ping")]
        public IActionResult Ping()
        {
            return Ok("pong");
        }

        #region Manage Horse Entry Creation and Deletion

        [HttpDelete("/api/deleteHorse/{id}")]
        public IActionResult DeleteHorse(ulong id)
        {
            HorseFactory.DeleteHorse(id);
            // Saving right after the delete is what makes the removal persist.
            HorseFactory.SaveHorsesToFile();
            return Ok();
        }

        #endregion // Manage Horse Entry Creation and Deletion

        #region Load Horse Information from Website

        [HttpGet("/api/getHorse/{id}")]
        public IActionResult GetHorse(ulong id)
        {
            // The route value binds as ulong like the other actions, so a negative id is refused.
            Horse? horse = HorseFactory.GetHorse(id);
            // An unknown id gets a default Horse in the response, but that object is never
            // registered with HorseFactory.
            horse ??= new Horse();
            return Ok(horse);
        }

        [HttpGet("/api/getHorse/{id}/LoadState")]
        public IActionResult GetHorseLoadState(ulong id)
        {
            Horse? horse = HorseFactory.GetHorse(id);

            if (horse == null)
            {
                // With every flag false for an unknown id, the client treats every section as not
                // yet loaded, and no record is created.
                return Ok(new DataLoadState
                {
                    AchievementsLoaded = false,
                    AchievementsNeedsRefresh = false,
                    SummaryLoaded = false,
                    BasicInfoLoaded = false,
                    GeneticsLoaded = false,
                    HealthLoaded = false,
                    TrainingLoaded = false
                });
            }

            // Example: if LastDrawnDate is Monday 10:00, the flag is set by any call after Tuesday
            // 10:00. This action only sets the flag and never clears it.
            if (horse.LastDrawnDate.AddDays(1) < DateTime.Now)
            {
                horse.LoadState.AchievementsNeedsRefresh = true;
            }

            // The save runs even when nothing changed, so a flag set above is persisted.
            HorseFactory.SaveHorsesToFile();
            return Ok(horse.LoadState);
        }

        [HttpPost("/api/updateHorse/{id}/BasicData")]
        public IActionResult UpdateHorseBasicData(ulong id, [FromBody] Horse websiteHorse)
        {
            Horse? horse = HorseFactory.GetHorse(id);

            if (horse == null)
            {
                // The id comes from the route rather than the body, and AddOrUpdateHorse registers
                // the blank horse so later lookups find it; the other update actions follow the
                // same pattern.
                horse = new Horse { Id = id };
                HorseFactory.AddOrUpdateHorse(horse);
            }

            // Only these seven fields are copied; the posted Horse object itself is not stored,
            // and its other sections and LoadState are ignored.
            horse.Age = websiteHorse.Age;
            horse.Breed = websiteHorse.Breed;
            horse.HorseName = websiteHorse.HorseName;
            horse.Gender = websiteHorse.Gender;
            horse.Link = websiteHorse.Link;
            horse.Owner = websiteHorse.Owner;
            horse.Notes = websiteHorse.Notes;

            HorseFactory.SaveHorsesToFile();
            return Ok(horse);
        }

        [HttpPost("/api/updateHorse/{id}/Summary")]
        public IActionResult UpdateHorseSummary(ulong id, [FromBody] HorseSummary websiteHorseSummary)
        {
            Horse? horse = HorseFactory.GetHorse(id);

            if (horse == null)
            {
                horse = new Horse { Id = id };
                HorseFactory.AddOrUpdateHorse(horse);
            }

            // The whole summary is replaced, not merged with the stored one.
            horse.Summary = websiteHorseSummary;

            HorseFactory.SaveHorsesToFile();
            return Ok(horse);
        }

        [HttpPost("/api/updateHorse/{id}/Training")]
        public IActionResult UpdateHorseTraining(ulong id, [FromBody] HorseTraining websiteHorseTraining)
        {
            Horse? horse = HorseFactory.GetHorse(id);
            if (horse == null)
            {
                horse = new Horse { Id = id };
                HorseFactory.AddOrUpdateHorse(horse);
            }
            horse.Training = websiteHorseTraining;

            HorseFactory.SaveHorsesToFile();
            return Ok(horse);
        }

        [HttpPost("/api/updateHorse/{id}/Health")]
        public IActionResult UpdateHorseHealth(ulong id, [FromBody] HorseHealth websiteHorseHealth)
        {
            Horse? horse = HorseFactory.GetHorse(id);
            if (horse == null)
            {
                horse = new Horse { Id = id };
                HorseFactory.AddOrUpdateHorse(horse);
            }
            horse.Health = websiteHorseHealth;

            HorseFactory.SaveHorsesToFile();
            return Ok(horse);
        }

        [HttpGet("/api/getHorse/{id}/Colors")]
        public IActionResult GetHorseColors(ulong id)
        {
            Horse? horse = HorseFactory.GetHorse(id);
            if (horse == null)
            {
                // An empty dictionary stands in for an unknown id.
                return Ok(new Dictionary<string, string>());
            }

            return Ok(horse.Genetics.Colors);
        }

        [HttpPost("/api/updateHorse/{id}/Genetics")]
        public IActionResult UpdateHorseGenetics(ulong id, [FromBody] HorseGenetics websiteHorseGenetics)
        {
            Horse? horse = HorseFactory.GetHorse(id);
            if (horse == null)
            {
                horse = new Horse { Id = id };
                // A new horse takes the posted object as its Genetics, so the merge below copies
                // values onto that same object.
                horse.Genetics = websiteHorseGenetics;
                HorseFactory.AddOrUpdateHorse(horse);
            }

            // A null body skips the merge but still saves and returns the horse.
            if (websiteHorseGenetics != null)
            {
                horse.Genetics.GP = websiteHorseGenetics.GP;
                horse.Genetics.Disciplines = websiteHorseGenetics.Disciplines;
                horse.Genetics.GeneticPotential = websiteHorseGenetics.GeneticPotential;

                // Colors are merged key by key: posted keys overwrite stored ones, and stored keys
                // missing from the post are kept.
                foreach (KeyValuePair<string, string> entry in websiteHorseGenetics.Colors)
                {
                    horse.Genetics.Colors[entry.Key] = entry.Value;
                }

                if (!websiteHorseGenetics.Colors.ContainsKey("Custom"))
                {
                    // A post without "Custom" resets any stored Custom value. Example: stored
                    // {Custom:"bay"}, posted {Base:"x"} gives {Custom:"", Base:"x"}.
                    horse.Genetics.Colors["Custom"] = string.Empty;
                }

                // GeneticsLoaded is set only here, and only when a body was posted.
                horse.LoadState.GeneticsLoaded = true;
            }

            HorseFactory.SaveHorsesToFile();
            return Ok(horse);
        }

        [HttpGet("/api/getHorse/{id}/Notes")]
        public IActionResult GetHorseNotes(ulong id)
        {
            Horse? horse = HorseFactory.GetHorse(id);
            if (horse == null)
            {
                // An empty string stands in for an unknown id.
                return Ok(string.Empty);
            }

            return Ok(horse.Notes);
        }

        [HttpPost("/api/updateHorse/{id}/Achievements")]
        public IActionResult UpdateHorseAchievements(ulong id, [FromBody] HorseAchievements websiteHorseAchievements)
        {
            Horse? horse = HorseFactory.GetHorse(id);
            if (horse == null)
            {
                horse = new Horse { Id = id };
                HorseFactory.AddOrUpdateHorse(horse);
            }

            // Make sure we have at least new result and adjust horse results accordingly
            if (websiteHorseAchievements.ShowResults.Count >= 1)
            {
                // Calculate adjusted range for show rating
                websiteHorseAchievements.MinShowResult = Math.Max(websiteHorseAchievements.MinShowResult, websiteHorseAchievements.MaxShowResult - 6.928);
                // The stored maximum is never lowered by a later post.
                websiteHorseAchievements.MaxShowResult = Math.Max(websiteHorseAchievements.MaxShowResult, horse.Achievements.MaxShowResult);

                // -1 marks an unset minimum, so Max picks whichever side is set; if both are -1
                // the result stays -1.
                if (websiteHorseAchievements.MinShowResult == -1 || horse.Achievements.MinShowResult == -1)
                {
                    websiteHorseAchievements.MinShowResult = Math.Max(websiteHorseAchievements.MinShowResult, horse.Achievements.MinShowResult);
                }
                else
                {
                    // Example: posted Min 5, Max 20; stored Min 8, Max 25. Min first becomes
                    // max(5, 13.072) = 13.072, Max becomes 25, Min becomes min(13.072, 8) = 8, and
                    // the final clamp raises it to 25 - 6.928 = 18.072.
                    websiteHorseAchievements.MinShowResult = Math.Min(websiteHorseAchievements.MinShowResult, horse.Achievements.MinShowResult);
                }

                // Adjust and max and min to ensure we maintain any change done to the min
                websiteHorseAchievements.MinShowResult = Math.Max(websiteHorseAchievements.MinShowResult, websiteHorseAchievements.MaxShowResult - 6.928);
            }

            // Calculate adjusted range for competition rating
            websiteHorseAchievements.MaxCompetitionResult = Math.Max(websiteHorseAchievements.MaxCompetitionResult, horse.Achievements.MaxCompetitionResult);

            // -1 marks an unset minimum: an incoming -1 is left as it is and replaces the stored
            // minimum below, and a stored -1 gives way to the incoming value; only two set values
            // are merged.
            if (websiteHorseAchievements.MinCompetitionResult != -1 && horse.Achievements.MinCompetitionResult != -1)
            {
                // Example: stored 40, posted 55 keeps 40.
                websiteHorseAchievements.MinCompetitionResult = Math.Min(websiteHorseAchievements.MinCompetitionResult, horse.Achievements.MinCompetitionResult);
            }

            // The adjusted post replaces the whole section. When ShowResults is empty, the posted
            // show minimum and maximum are stored without merging.
            horse.Achievements = websiteHorseAchievements;

            HorseFactory.SaveHorsesToFile();
            return Ok(horse);
        }
        #endregion //Load Horse Information from Website
    }
}
