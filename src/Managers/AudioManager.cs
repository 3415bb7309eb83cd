using System.Collections.Generic;
using _ValsaDex.Scripts.Save;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Plays music and one-shot sound effects; the music and SFX toggles are saved through
    /// ISaveable.
    /// </summary>
    public class AudioManager : MonoBehaviour, ISaveable
    {
        [SerializeField] private AudioSource runBackgroundMusicSource;
        [SerializeField] private AudioSource soundSource; 
        private Dictionary<SoundType, AudioClip> _sounds;

        public static AudioManager Instance { get; private set; }

        private bool _musicEnabled;
        private bool _sfxEnabled;
        private bool _lastMusicPlayed;

        private void Awake()
        {
            // Last Awake wins; there is no duplicate check.
            Instance = this;
            
            _sounds = new Dictionary<SoundType, AudioClip>();
            foreach (SoundType sound in System.Enum.GetValues(typeof(SoundType)))
            {
                // Each SoundType must have a clip at Resources/Audio/<name>. A missing one loads
                // as null and stays in the dictionary.
                _sounds[sound] = Resources.Load<AudioClip>("Audio/" + sound);
            }
        }

        public void Init(SaveLoadManager saveLoadManager)
        {
            Load(saveLoadManager);
        }

        public void PlaySound(SoundType sound, float vol = 1f)
        {
            if(!_sfxEnabled) return;
            soundSource.PlayOneShot(_sounds[sound], vol);
        }

        public void PlayRunBackgroundMusic(bool play)
        {
            // Recorded before the enabled check, so turning music back on in SetMusic restores the
            // latest requested state.
            _lastMusicPlayed = play;
            if(!_musicEnabled) return; 
            
            // play == true stops the music and false starts the menu track, so the parameter
            // behaves as "a run is starting".
            if (play)
            {
                runBackgroundMusicSource.Stop();
            }
            else
            {
                runBackgroundMusicSource.clip = _sounds[SoundType.MenuMusic];
                runBackgroundMusicSource.Play();
            }
        }

        #region Setting

        public void SetMusic(int option)
        {
            // Option 0 means on and any other value means off, matching the order of the settings
            // choices.
            _musicEnabled = option == 0;
            
            if (_musicEnabled)
            {
                PlayRunBackgroundMusic(_lastMusicPlayed);
            }
            else
            {
                runBackgroundMusicSource.Stop();
            }
        }
        
        public void SetSfx(int option)
        {
            _sfxEnabled = option == 0;
        }

        #endregion

        #region Saving

        public void PrepareForSave(SaveGameState gameState)
        {
            gameState.gameManagerState.musicEnabled = _musicEnabled;
            gameState.gameManagerState.sfxEnabled = _sfxEnabled;
        }

        private void Load(SaveLoadManager saveLoadManager)
        {
            // Registered before the new-game early return, so even a fresh game gets saved.
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
            {
                _musicEnabled = true;
                _sfxEnabled = true;
                return;
            }
            
            _musicEnabled = saveLoadManager.SavedState.gameManagerState.musicEnabled;
            _sfxEnabled = saveLoadManager.SavedState.gameManagerState.sfxEnabled;
        }

        #endregion
    }
}
