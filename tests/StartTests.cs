/*
 * Checks scene start-up, car and enemy speed properties, and the environment's textures, animation
 * and weather. Each test builds the scene and runs it briefly, so the profile is loaded and
 * validated and the managers exist before the objects under test are made. Car and enemy property
 * managers are then built on their own and fed a bare CarEngine whose speed the test sets. The
 * environment test goes through EnvironmentManager's setters and reads one private field by
 * reflection. Float results are compared within 0.001 through FloatComparer.
 */
using System.Reflection;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.car;
using com.branevia.retroracers.model.item.player.upgrade;
using UnityEngine;
using Xunit;

public class StartTests {
    [Fact]
    public void StartLoadsAndValidatesProfileThenPlaysEnvironmentAnimation() {
        Device.New();
        Scene.Build();
        // Right after Build the environment animation has not started. It is only playing after
        // the start-up that runs inside Scene.Run.
        Assert.False(Scene.Environment.GetComponent<Animation>().isPlaying);
        Scene.Run(0.1f);
        Assert.Equal("cruiser", Assert.Single(Device.Local().Cars).BaseGameItemId);
        Assert.True(Scene.Environment.GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void CarValuesAddUpgradeBonusesToCarModelAndBaseData() {
        Device.New();
        Scene.Build();
        foreach (string upgradeId in new[] { "engine_1", "tires_1", "nitro_1" }) {
            // Upgrades are added before Scene.Run, so the UpgradeManager that starts there picks
            // them up.
            UserProfilePersistence.Instance.UserProfile.Upgrades.Add(new PlayerUpgrade { BaseGameItemId = upgradeId });
        }
        Scene.Run(0.1f);

        CarData data = new CarData { SpeedThreshold = 50, TurningCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) };
        BaseCarPropertyManager car = new BaseCarPropertyManager(data, null);
        car.SetCarModel(GameItemContainer.Instance.GetGameItem<CarModel>("cruiser"));
        car.SetUpgradeValues(UpgradeManager.Instance.GetUpgradeValues());
        // Setting a car model and upgrade values leaves CarData untouched. The totals exist only
        // in the manager's getters.
        Assert.Equal(0, data.MaxSpeedInKPH);
        // 190 / 3.6 turns 190 km/h into metres per second, which GetCarMaxSpeed reports.
        Assert.Equal(new[] { 190f, 190 / 3.6f, 6f, 100f }, new[] { car.GetCarMaxSpeedKPH(), car.GetCarMaxSpeed(), car.GetCarZeroToMax(), car.GetMaxFuel() }, new FloatComparer());
        Assert.Equal(new[] { 260f, 40f, 3f, 4f }, new[] { car.GetMaxSpeedWithNitroKPH(), car.GetNitroMaxSpeedKPH(), car.GetNitroDuration(), car.GetNitroUses() }, new FloatComparer());

        CarEngine engine = new GameObject("Car").AddComponent<CarEngine>();
        // 25 / 3.6 m/s is 25 km/h, half of SpeedThreshold 50 on the linear turning curve. The
        // masked reading of 31.25 is 25 × 1.25.
        engine.CurrentSpeed = 25 / 3.6f;
        Assert.Equal(0.6f, car.GetTurningStrength(engine), 3);
        Assert.Equal(31.25f, car.GetCurrentSpeedKPHMasked(engine), 3);
        engine.CurrentSpeed = 100;
        Assert.Equal(1.2f, car.GetTurningStrength(engine), 3);
    }

    [Fact]
    public void EnemyWithDriverEasesInRubberBandBonus() {
        Device.New();
        Scene.Build();
        Scene.Run(0.1f);
        CarEngine engine = new GameObject("Enemy").AddComponent<CarEngine>();
        engine.CurrentSpeed = 20;
        // The enemy's distance of 500 behind the player is what gives it a catch-up bonus.
        EnemyCar enemyCar = engine.gameObject.AddComponent<EnemyCar>();
        enemyCar.DistanceBehindPlayer = 500;
        engine.Controller = enemyCar;

        EnemyCarPropertyManager enemy = new EnemyCarPropertyManager();
        // With no driver set, the engine's own speed of 20 comes back unchanged.
        Assert.Equal(20, enemy.GetCurrentSpeed(engine));
        EnemyDriver driver = new EnemyDriver();
        Scene.Set(driver, "m_speedMultiplier", 1.1f);
        enemy.Driver = driver;
        // Adding a driver with multiplier 1.1 gives about 22, a little over 20 × 1.1, on the first
        // call. The bonus then grows with each further call.
        Assert.InRange(enemy.GetCurrentSpeed(engine), 22.05f, 22.1f);
        for (int i = 0; i < 1000; i++) {
            enemy.GetCurrentSpeed(engine);
        }
        // After 1000 more calls the speed has settled at 27, which is 97.2 in km/h.
        Assert.Equal(27, enemy.GetCurrentSpeed(engine), 2);
        Assert.Equal(27 * 3.6f, enemy.GetCurrentSpeedKPH(engine), 1);
    }

    [Fact]
    public void EnvironmentTexturesAnimationAndWeather() {
        Device.New();
        Scene.Build();
        Scene.Run(0.1f);
        EnvironmentManager environment = Scene.Environment.GetComponent<EnvironmentManager>();
        Texture day = new Texture(), night = new Texture(), alpha = new Texture(), sun = new Texture(), clouds = new Texture(), snow = new Texture();

        // With no night texture given, the day texture also serves as night.
        environment.SetBackground(day, null, alpha);
        Assert.Same(day, environment.GetNightTexture());
        environment.SetBackground(day, night, alpha);
        environment.SetSun(sun);
        environment.SetClouds(clouds);
        environment.SetSnow(snow);
        Assert.Equal(new[] { day, night, alpha, sun, clouds }, new[] { environment.GetDayTexture(), environment.GetNightTexture(), environment.GetAlphaTexture(), environment.GetSunTexture(), environment.GetCloudTexture() });
        // The snow meshes are private, so reflection is needed to check that SetSnow put the
        // texture on each one's _MainTex.
        MeshRenderer[] snowMeshes = (MeshRenderer[])typeof(EnvironmentManager).GetField("m_snowMeshs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(environment);
        Assert.All(snowMeshes, p_mesh => Assert.Same(snow, p_mesh.sharedMaterial.GetTexture("_MainTex")));

        Animation animation = Scene.Environment.GetComponent<Animation>();
        // This wrap mode is set before SetAnimation, and it must survive the clip being replaced.
        animation.wrapMode = WrapMode.Loop;
        environment.GetAnimation();
        AnimationClip clip = new AnimationClip();
        environment.SetAnimation(clip);
        Assert.Same(clip, environment.GetAnimation());
        Assert.Equal(WrapMode.Loop, Scene.Environment.GetComponent<Animation>().wrapMode);

        // Clear empties all five texture slots but keeps the animation clip.
        environment.Clear();
        Assert.Equal(new Texture[5], new[] { environment.GetDayTexture(), environment.GetNightTexture(), environment.GetAlphaTexture(), environment.GetSunTexture(), environment.GetCloudTexture() });
        Assert.Same(clip, environment.GetAnimation());

        environment.StartRain(1);
        environment.StartSnow(1);
        // Rain and snow at strength 1 together give a curve factor of 1.8 and an input filter of
        // 0.3. Stopping both goes back to 1 and 0.
        Assert.Equal(new[] { 1.8f, 0.3f }, new[] { environment.WeatherCurveFactor, environment.WeatherInputFilter }, new FloatComparer());
        environment.StopRain(1);
        environment.StopSnow(1);
        Assert.Equal(new[] { 1f, 0f }, new[] { environment.WeatherCurveFactor, environment.WeatherInputFilter }, new FloatComparer());
    }

    private class FloatComparer : System.Collections.Generic.IEqualityComparer<float> {
        public bool Equals(float p_a, float p_b) {
            return System.Math.Abs(p_a - p_b) < 0.001f;
        }

        public int GetHashCode(float p_value) {
            // Every value gets the same hash, because floats that are equal within the tolerance
            // may have different bits. Distinct hashes would split values that Equals counts as
            // equal.
            return 0;
        }
    }
}
