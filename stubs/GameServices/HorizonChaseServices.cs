// Stand-in for the game's own online services (Branevia.hcapi), a server that is not rebuilt here.
// Nothing goes over the network: the leaderboard keeps each player's best time on each track in
// memory, and answers at once.
using System;
using System.Collections.Generic;
using Branevia.hcapi.model.request.leaderboard;
using Branevia.hcapi.model.response;
using Branevia.hcapi.services.util;
using UnityEngine;

public class GoogleCloudSettings {
}

namespace Branevia.hcapi.services {
    public static class GoogleCloudSettingsProvider {
        public static GoogleCloudSettings Settings { get; } = new GoogleCloudSettings();
    }
}

namespace Branevia.hcapi.services.util {
    public interface IWebRequestHelper {
    }

    public class WebRequestHelper : MonoBehaviour, IWebRequestHelper {
    }
}

namespace Branevia.hcapi.model.request.leaderboard {
    public class SetScoreRequest {
        public string fbid;
        public string token;
        public string track;
        public string platform;
        public string car;
        public long time;
    }
}

namespace Branevia.hcapi.model.response {
    public class ReturnWS {
        public bool success;
        public string message;
    }
}

namespace Branevia.hcapi {
    public class HorizonChaseServices {
        /// <summary>
        /// The best (lowest) time of each player on each track.
        /// </summary>
        public static Dictionary<(string track, string fbid), SetScoreRequest> BestScores { get; } = new Dictionary<(string track, string fbid), SetScoreRequest>();

        public HorizonChaseServices(GoogleCloudSettings p_settings, IWebRequestHelper p_requestHelper) {
        }

        public void setScore(SetScoreRequest p_request, Action<ReturnWS> p_callback) {
            if (string.IsNullOrEmpty(p_request.fbid) || string.IsNullOrEmpty(p_request.token)) {
                p_callback(new ReturnWS { success = false, message = "A score needs the player's id and token." });
                return;
            }
            SetScoreRequest best;
            if (!BestScores.TryGetValue((p_request.track, p_request.fbid), out best) || p_request.time < best.time) {
                BestScores[(p_request.track, p_request.fbid)] = p_request;
            }
            p_callback(new ReturnWS { success = true, message = "Score kept." });
        }
    }
}
