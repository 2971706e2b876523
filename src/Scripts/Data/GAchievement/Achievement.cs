/*
 * Data shapes for achievements that Newtonsoft reads and writes as JSON, with each property mapped
 * to a lower-case key. AchievementList wraps the entries under an "achievements" key. ToString
 * builds a one-line summary that joins the prerequisite ids with commas.
 */
using System.Linq;
using BrataRen.CityMerge.WorldArea;
using Newtonsoft.Json;

namespace Game.Scripts.Data.GAchievement
{
    [System.Serializable]
    public class Achievement
    {
        [JsonProperty(PropertyName = "id")] public int Id { get; set; }
        [JsonProperty(PropertyName = "name")] public string Name { get; set; }
        [JsonProperty(PropertyName = "type")] public AchievementType Type { get; set; }
        [JsonProperty(PropertyName = "description")] public string Description { get; set; }
        [JsonProperty(PropertyName = "reward")] public int Reward { get; set; }
        [JsonProperty(PropertyName = "prerequisites")] public int[] Prerequisites { get; set; }
        [JsonProperty(PropertyName = "target")] public int Target { get; set; }
        [JsonProperty(PropertyName = "world")] public WorldType World { get; set; }

        public override string ToString()
        {
            // Prerequisites must be non-null here, because Select is called on it; an empty array
            // prints as prerequisites=[]. For ids 3 and 7 the segment reads prerequisites=[3, 7].
            return string.Format(
                "Achievement : id={0}, name={1}, type={2}, description={3}, reward={4}, prerequisites=[{5}], target={6}, world={7}",
                Id, Name, Type.ToString(), Description, Reward, string.Join(", ", Prerequisites.Select(p => p.ToString()).ToArray()), Target, World.ToString());
        }
    }

    [System.Serializable]
    public class AchievementList
    {
        [JsonProperty(PropertyName = "achievements")] public System.Collections.Generic.List<Achievement> Achievements;
    }
}
