/*
 * Loads every configured audio event into a clip map, then plays music and sound effects through
 * AudioSource components on one created GameObject. The source at index 0 is reserved for
 * background music. Sources from index 1 on serve effects and are reused once they stop playing.
 * Two data bindings on the "gamedata" context switch music and effects on and off at runtime. The
 * first use of Inst runs Init, so the DataProvider service and that context must already exist.
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using UnityEngine;


namespace BrataRen.CityMerge.Audio
{
    public class AudioController : IProvider
    {


		/// <summary>
		/// Created by Init. It holds every AudioSource this class adds, and Destroy removes it.
		/// </summary>
		private GameObject audioPlayer;

		private List<AudioSource> audioSources;

		/// <summary>
		/// Maps eventId to a loaded clip. Events whose clip was not found under Resources/Audio are
		/// left out, so lookups for them return null.
		/// </summary>
		private Dictionary<string, AudioClip> audioEventMap;


		public static AudioController inst;
		/// <summary>
		/// Lazy singleton: the first access builds the instance and runs Init, which needs the
		/// service locator and the context manager already set up.
		/// </summary>
		public static AudioController Inst
		{
			get
			{
				if (inst == null)
				{
					inst = new AudioController ();
					inst.Init ();
				}

				return inst;
			}
		}

        private DataProvider dataProvider;

        private bool isSfxOn = true;
        private bool isMusicOn = true;

        BindingObject sfxBinding = new BindingObject();
        BindingObject musicBinding = new BindingObject();

        public void Init()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            AudioEventMapData audioEventMapData = dataProvider.GetAudioEventMap();
			audioEventMap = new Dictionary<string, AudioClip> ();

            // Dictionary.Add throws if two entries share an eventId, so event ids in the map data
            // must be unique.
            foreach (AudioEvent audioEvent in audioEventMapData.audioEvents)
			{
				AudioClip audioClip = Resources.Load<AudioClip>("Audio/" + audioEvent.filename);

				if (audioClip != null) {
					
					audioEventMap.Add (audioEvent.eventId, audioClip);

					Debug.Log (string.Format ("Loaded file with eventId: {0} and name: {1}", audioEvent.eventId, audioEvent.filename));

				} else {
					Debug.LogWarning (string.Format ("Warning: Could not find audioclip with eventId: {0} and name: {1}", audioEvent.eventId, audioEvent.filename));
				}
			}

            audioPlayer = new GameObject("AudioPlayer");
			audioSources = new List<AudioSource> ();
			// This first source lands at index 0 and becomes the music source that
			// PlayBackgroundMusic indexes directly.
			CreateNewSource ();

            SetupBinding();
        }

        private void SetupBinding()
        {
            Context gameData = ContextManager.Inst["gamedata"];

            sfxBinding.Init("game.sfx", gameData);
            musicBinding.Init("game.bg", gameData);

            // Each time the "game.sfx" value changes, it is read as a bool and passed on, so
            // looping effects start or stop along with the setting.
            sfxBinding.RegisterValueChangedListener((obj) => { OnSfxSettingsChanged(obj, sfxBinding.GetValue<bool>()); });
            musicBinding.RegisterValueChangedListener((obj) => 
            {
                isMusicOn = musicBinding.GetValue<bool>();

                if (!isMusicOn) {
                    GiveBackgroundSource().Stop();
                } else {
                    GiveBackgroundSource().Play();
                }
            });
        }


#region Public Methods

        /// <summary>
        /// Reports only the effects flag. Music state is not included.
        /// </summary>
        public bool IsMuted()
        {
            return !isSfxOn;
        }
        public void ToggleAudio()
        {
            // Flips the flag locally without writing the "game.sfx" binding, so the two can
            // disagree until the binding next changes.
            isSfxOn = !isSfxOn;
        }

#endregion Public Methods

        
        

#region AudioSource Management

        private AudioSource GiveBackgroundSource()
        {
            if (audioSources.Count > 0) {
                return audioSources[0];
            }

            return CreateNewSource();
        }

		private AudioSource GiveSource()
		{
			// Starts at 1 to skip the music source. The first effect source that is not playing is
			// reused, and a new one is added only when all are busy.
			for (int i = 1; i < audioSources.Count; i++) {
				if (!audioSources [i].isPlaying) {
					return audioSources [i];
				}
			}

			return CreateNewSource ();
		}

		private AudioSource CreateNewSource()
		{
            AudioSource source = audioPlayer.AddComponent<AudioSource>();
            audioSources.Add (source);
			return source;
		}

        private void OnSfxSettingsChanged(object setting, object currentValue)
        {
            isSfxOn = (bool)currentValue;

            // Only looping effects are restarted or stopped here. One-shot effects that are
            // already playing finish on their own.
            for(int i = 1; i < audioSources.Count; i++)
            {
                if (audioSources[i].loop){ 
                    if (isSfxOn) {
                        audioSources[i].Play();
                    }else{
                        audioSources[i].Stop();
                    }
                }
            }

        }

        #endregion

        #region Public Methods

        public void PlayEffect(string eventId, bool isLooping = false, float pitch = 1, float volume = 1)
		{
			if (isSfxOn) {
				AudioClip clip = GetEffectClip (eventId);

				if (clip != null) {

					AudioSource source = GiveSource ();
					source.volume = volume;
					source.loop = isLooping;		
					source.pitch = pitch;
					source.clip = clip;
					source.Play ();
				}
			}
		}

		public void StopEffect(string eventId)
		{
			AudioClip clip = GetEffectClip (eventId);

			if (clip != null) {
				for (int i = 1; i < audioSources.Count; i++) {
					// Stops only the first matching source from index 1 on. Other sources playing
					// the same clip keep going.
					if (audioSources [i].clip.Equals(clip)) {
						audioSources [i].loop = false;
						audioSources [i].Stop ();
						break;
					}
				}
			}
		}

		public void PlayBackgroundMusic(string eventId, bool isLooping, float pitch = 1, float volume = 1)
		{
			AudioClip clip = GetEffectClip (eventId);

			if (clip != null) {

				AudioSource source = audioSources [0];
				source.volume = volume;
				source.loop = isLooping;		
				source.pitch = pitch;
				source.clip = clip;

                // The clip is assigned even while music is off, so the music binding can Play it
                // later when music is switched back on.
                if (isMusicOn)
                {
                    source.Play();
                }
			}
		}

        public void StopBackgroundMusic(string eventId, bool isLooping, float pitch = 1, float volume = 1)
        {
            AudioClip clip = GetEffectClip(eventId);

            if (clip != null)
            {

                AudioSource source = audioSources[0];
                source.volume = volume;
                source.loop = isLooping;
                source.pitch = pitch;
                source.clip = clip;

                source.Stop();
            }
        }

        #endregion


        #region Service Methods

        public void Awake()
		{

            
        }

		public void Start()
		{

		}

		public void Destroy()
		{
			audioSources.Clear ();
			GameObject.Destroy (audioPlayer);
		}

		public AudioClip GetEffectClip(string eventId)
		{
			if (!audioEventMap.ContainsKey (eventId)) {
				Debug.LogWarning (string.Format ("Warning: Audio with eventId:D {0} is not found.", eventId));
				return null;
			} 

			return audioEventMap [eventId];
		}

		#endregion
	}
}
