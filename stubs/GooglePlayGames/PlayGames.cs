// Stand-in for Google Play Games (GooglePlayGames), the cloud service for saved games and
// achievements. Not the service: each named save is a file in one folder (PLAYGAMES_SAVE_DIR names
// it, else PlayGamesSaves beside the program), achievements are kept in memory, and every answer
// comes at once.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames.BasicApi {
    public enum DataSource {
        ReadCacheOrNetwork
    }
}

namespace GooglePlayGames.BasicApi.SavedGame {
    public enum ConflictResolutionStrategy {
        UseLongestPlaytime
    }

    public enum SavedGameRequestStatus {
        Success,
        InternalError
    }

    public enum SelectUIStatus {
        UserClosedUI
    }

    public interface ISavedGameMetadata {
        string Filename { get; }
        string Description { get; }
        TimeSpan TotalTimePlayed { get; }
    }

    public class SavedGameMetadataUpdate {
        internal TimeSpan? m_playedTime;
        internal string m_description;

        public class Builder {
            private readonly SavedGameMetadataUpdate m_update = new SavedGameMetadataUpdate();

            public Builder WithUpdatedPlayedTime(TimeSpan p_playedTime) {
                m_update.m_playedTime = p_playedTime;
                return this;
            }

            public Builder WithUpdatedDescription(string p_description) {
                m_update.m_description = p_description;
                return this;
            }

            public SavedGameMetadataUpdate Build() {
                return m_update;
            }
        }
    }

    public interface ISavedGameClient {
        void OpenWithAutomaticConflictResolution(string p_filename, DataSource p_source, ConflictResolutionStrategy p_strategy, Action<SavedGameRequestStatus, ISavedGameMetadata> p_callback);
        void ReadBinaryData(ISavedGameMetadata p_game, Action<SavedGameRequestStatus, byte[]> p_callback);
        void CommitUpdate(ISavedGameMetadata p_game, SavedGameMetadataUpdate p_update, byte[] p_data, Action<SavedGameRequestStatus, ISavedGameMetadata> p_callback);
        void ShowSelectSavedGameUI(string p_title, uint p_maxDisplayed, bool p_allowCreate, bool p_allowDelete, Action<SelectUIStatus, ISavedGameMetadata> p_callback);
    }
}

namespace GooglePlayGames {
    public class PlayGamesPlatform {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public ISavedGameClient SavedGame { get; } = new FileSavedGameClient();

        /// <summary>The achievements reported unlocked.</summary>
        public HashSet<string> UnlockedAchievements { get; } = new HashSet<string>();

        /// <summary>
        /// Every report is accepted at once without a signed-in player, unlike Google Play Games,
        /// which needs one.
        /// </summary>
        public void UnlockAchievement(string p_achievementId, Action<bool> p_callback) {
            UnlockedAchievements.Add(p_achievementId);
            p_callback(true);
        }
    }

    /// <summary>
    /// Saves kept as files: played time, description, then the data. One copy of each save lives
    /// here, so there is never a conflict to resolve.
    /// </summary>
    internal class FileSavedGameClient : ISavedGameClient {
        private class SaveFile : ISavedGameMetadata {
            public string Filename { get; set; }
            public string Description { get; set; }
            public TimeSpan TotalTimePlayed { get; set; }
            public byte[] Data = new byte[0];
            public string Path;
        }

        public void OpenWithAutomaticConflictResolution(string p_filename, DataSource p_source, ConflictResolutionStrategy p_strategy, Action<SavedGameRequestStatus, ISavedGameMetadata> p_callback) {
            // p_source and p_strategy are not read here, unlike Google Play Games, which uses them
            // to choose where to read from and how to settle conflicting copies.
            string folder = Environment.GetEnvironmentVariable("PLAYGAMES_SAVE_DIR") ?? Path.Combine(AppContext.BaseDirectory, "PlayGamesSaves");
            SaveFile save = new SaveFile { Filename = p_filename, Path = Path.Combine(folder, p_filename + ".save") };
            try {
                Directory.CreateDirectory(folder);
                if (File.Exists(save.Path)) {
                    using (BinaryReader reader = new BinaryReader(File.OpenRead(save.Path))) {
                        save.TotalTimePlayed = TimeSpan.FromTicks(reader.ReadInt64());
                        save.Description = reader.ReadString();
                        save.Data = reader.ReadBytes(reader.ReadInt32());
                    }
                }
            } catch (IOException) {
                p_callback(SavedGameRequestStatus.InternalError, null);
                return;
            }
            p_callback(SavedGameRequestStatus.Success, save);
        }

        public void ReadBinaryData(ISavedGameMetadata p_game, Action<SavedGameRequestStatus, byte[]> p_callback) {
            p_callback(SavedGameRequestStatus.Success, ((SaveFile)p_game).Data);
        }

        public void CommitUpdate(ISavedGameMetadata p_game, SavedGameMetadataUpdate p_update, byte[] p_data, Action<SavedGameRequestStatus, ISavedGameMetadata> p_callback) {
            // A commit does not close the save, and the same metadata can be committed again,
            // unlike Google Play Games, which closes it and needs it opened again first.
            SaveFile save = (SaveFile)p_game;
            save.TotalTimePlayed = p_update.m_playedTime ?? save.TotalTimePlayed;
            save.Description = p_update.m_description ?? save.Description;
            save.Data = p_data;
            try {
                using (BinaryWriter writer = new BinaryWriter(File.Create(save.Path))) {
                    writer.Write(save.TotalTimePlayed.Ticks);
                    writer.Write(save.Description ?? string.Empty);
                    writer.Write(p_data.Length);
                    writer.Write(p_data);
                }
            } catch (IOException) {
                p_callback(SavedGameRequestStatus.InternalError, null);
                return;
            }
            p_callback(SavedGameRequestStatus.Success, save);
        }

        public void ShowSelectSavedGameUI(string p_title, uint p_maxDisplayed, bool p_allowCreate, bool p_allowDelete, Action<SelectUIStatus, ISavedGameMetadata> p_callback) {
            // There is no screen here to show a picker on.
            p_callback(SelectUIStatus.UserClosedUI, null);
        }
    }
}
