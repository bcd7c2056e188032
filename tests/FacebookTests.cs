/*
 * Drives the Facebook login, friend list, picture and score paths through a built scene and checks
 * what reaches the persisted profile. Most tests go through LogIn, which builds the scene, lets
 * start-up settle and then taps login on the FacebookManager singleton. Event handlers have to be
 * attached before that call, because login raises OnLogin and OnFriendlistFetched while it runs.
 * The tests read the profile back through Device.Local and compare it with the manager's own
 * state.
 */
using System;
using System.IO;
using System.Linq;
using Branevia.hcapi;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.race;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class FacebookTests {
    /// <summary>
    /// Starts the game, lets the wait for a cached login pass, and taps login.
    /// </summary>
    private static FacebookManager LogIn() {
        Scene.Build();
        Scene.Run(2.5f);
        FacebookManager.Instance.LoginToFacebook();
        // The same singleton that received the login call is returned, so callers can read the
        // login result from it.
        return FacebookManager.Instance;
    }

    private static FacebookScoreComponent Row() {
        return new GameObject("Leaderboard Row").AddComponent<FacebookScoreComponent>();
    }

    [Fact]
    public void LoginFetchesFriendsAndIsRememberedAtNextStart() {
        Device.New();
        bool loggedIn = false, fetched = false;
        // Both flags stay false unless these handlers are attached before LogIn, since the events
        // fire during that call.
        FacebookManager.Instance.OnLogin += () => loggedIn = true;
        FacebookManager.Instance.OnFriendlistFetched += () => fetched = true;
        FacebookManager facebook = LogIn();

        Assert.True(loggedIn && fetched && facebook.IsLoggedIn);
        Assert.Equal(6, facebook.FriendIds.Length);
        // The unknown id "1" checks the fallback: GetUserName answers "No Name" instead of
        // failing.
        Assert.Equal(new[] { "Sam", "Alex", "No Name" }, new[] { facebook.FriendIds[0], facebook.PlayerId, "1" }.Select(facebook.GetUserName));
        Assert.True(Device.Local().IsLoggedToFacebook);

        // After the restart, nothing calls LoginToFacebook. Being logged in after 2.5 seconds
        // therefore rests only on the flag saved by the first login.
        Device.Restart();
        Scene.Build();
        Scene.Run(2.5f);
        Assert.True(FacebookManager.Instance.IsLoggedIn);
    }

    [Fact]
    public void LoginWithNoAccountFailsAndClearsAutoLogin() {
        Device.New();
        // The saved flag makes start-up try an automatic login, which then meets the account file
        // pointed to below, one the test never writes.
        UserProfilePersistence.Load().SetLoggedToFacebook(true);
        Environment.SetEnvironmentVariable("FACEBOOK_ACCOUNT", Path.Combine(Device.Folder, "none.json"));
        Scene.Build();
        Scene.Run(2.5f);

        Assert.False(FacebookManager.Instance.IsLoggedIn);
        Assert.False(Device.Local().FacebookAutoLogin);
    }

    [Fact]
    public void PicturesGoToTheirRowsAndTheFirstFriendsAreKeptPastLogout() {
        Device.New();
        FacebookManager facebook = LogIn();
        FacebookScoreComponent player = Row(), friend = Row(), sixthFriend = Row();
        facebook.GetPlayerPicture(player);
        Assert.Equal("10001", player.Picture.name);

        facebook.LogoutFromFacebook();
        Assert.False(facebook.IsLoggedIn || Device.Local().IsLoggedToFacebook);
        // Both calls come after logout. The first friend's picture still arrives, while the row
        // for 10007 stays without one.
        facebook.GetUserPicture("10002", friend);
        facebook.GetUserPicture("10007", sixthFriend);
        Assert.Equal("10002", friend.Picture.name);
        Assert.Null(sixthFriend.Picture);
    }

    [Fact]
    public void SetScoreKeepsRaceTimeForPlayerAndCar() {
        Device.New();
        FacebookManager facebook = LogIn();
        bool scoreSet = false;
        facebook.OnScoreSet += () => scoreSet = true;
        StaticData.Race = GameItemContainer.Instance.GetGameItem<Race>("01_san_francisco_1");
        StaticData.CarId = "roadster";
        // 83.4567 seconds is kept as 83456, since 83456.7 loses its fraction instead of rounding
        // up. It is stored under the pair of race id and player id, together with the selected
        // car.
        facebook.SetScore(new GameObject("Race"), 83.4567);

        var kept = HorizonChaseServices.BestScores[("01_san_francisco_1", "10001")];
        Assert.Equal(new object[] { 83456L, "roadster" }, new object[] { kept.time, kept.car });
        Assert.True(scoreSet);
    }
}
