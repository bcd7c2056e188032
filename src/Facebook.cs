using System.Collections.Generic;
using com.branevia.retroracers.model.item.game.race;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Users' pictures, fetched through the Graph API and kept for the leaderboard rows that show them.
/// </summary>
public class FacebookPictureCache {
    private readonly Dictionary<string, Texture> m_pictures = new Dictionary<string, Texture>();

    public void RetrieveUserPicture(string p_userId) {
        RetrieveUserPicture(p_userId, null);
    }

    public void RetrieveUserPicture(string p_userId, FacebookScoreComponent p_component) {
        Texture picture;
        if (m_pictures.TryGetValue(p_userId, out picture)) {
            if (p_component != null) p_component.SetPicture(picture);
            return;
        }

        FB.API("/" + p_userId + "/picture?type=square", HttpMethod.GET, p_result => {
            if (!string.IsNullOrEmpty(p_result.Error)) {
                Debug.LogWarning("[FacebookPictureCache] Couldn't fetch the picture of " + p_userId + ": " + p_result.Error);
                return;
            }
            m_pictures[p_userId] = p_result.Texture;
            if (p_component != null) p_component.SetPicture(p_result.Texture);
        });
    }
}

/// <summary>
/// A leaderboard row; shows the user's picture.
/// </summary>
public class FacebookScoreComponent : MonoBehaviour {
    public Texture Picture { get; private set; }

    public void SetPicture(Texture p_picture) {
        Picture = p_picture;
    }
}

/// <summary>
/// The race being played and the car chosen for it.
/// </summary>
public static class StaticData {
    public static Race Race;
    public static string CarId;
}
