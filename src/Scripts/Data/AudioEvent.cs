/*
 * Plain data holders that pair an audio event id with a filename and collect them in one list.
 */
namespace BrataRen.CityMerge
{
    public class AudioEvent
    {
        public string eventId;
        public string filename;
    }

    public class AudioEventMapData
    {
        public System.Collections.Generic.List<AudioEvent> audioEvents;
    }
}
