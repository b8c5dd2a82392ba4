using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Gamelogic.Grids;
using JsonFx.Json;
using Vietnam.AI;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.Units;
using Xunit;

namespace Vietnam.Tests
{
    /// <summary>The save format: what GameController.SaveGame writes, LoadGame reads back.</summary>
    public class SaveFormatTests : GameTest
    {
        [Fact]
        public void GameDataRoundTripsWithItsSubclassesMissionAndPoints()
        {
            MoveMission mission = new MoveMission();
            typeof(MoveMission).GetProperty("Target").SetValue(mission, new PointyHexPoint(4, -2));
            GameData data = new GameData
            {
                Name = "Round trip",
                LevelSeed = 1234,
                Settings = NewGame.Normal(),
                Money = 9000,
                HistoricalHeartsAndMinds = new List<float> { 50f, 47.25f },
                SavableObjects = new List<SavableObjectData>
                {
                    new USAUnitSavableData { ObjectType = SavableObjectType.Infantry, Position = new PointyHexPoint(1, 2), MovesLeft = 3, CurrentMission = mission },
                    new EnemyUnitSavableData { ObjectType = SavableObjectType.VCUnit, Position = new PointyHexPoint(-1, 5) },
                    new VillageSavableData { ObjectType = SavableObjectType.Village, Position = new PointyHexPoint(6, 0) },
                },
                AIData = new AIData(),
                MapInfo = new[] { new GameTileSaveInfo { IntelligenceEvents = new[] { 1, 0 }, Jungle = true } },
                UnitPurchaseCount = new[] { 2, 0 },
            };

            string path = Path.Combine(DataPath, "roundtrip.sav");
            JsonWriterSettings writeSettings = new JsonWriterSettings();
            writeSettings.TypeHintName = "__typeHint";
            writeSettings.AddTypeConverter(new PointyHexPointConverter());
            using (JsonWriter writer = new JsonWriter(path, writeSettings))
                writer.Write(data);

            JsonReaderSettings readSettings = new JsonReaderSettings();
            readSettings.TypeHintName = "__typeHint";
            readSettings.TypeHintArrays = true;
            readSettings.AddTypeConverter(new PointyHexPointConverter());
            GameData read;
            using (StreamReader text = new StreamReader(path))
                read = new JsonReader(text, readSettings).Deserialize<GameData>();

            // The save list reads the name from the start of the file.
            Assert.StartsWith("{\"Name\":\"Round trip\"", File.ReadAllText(path));
            Assert.Equal(GameSettings.GameMode.Normal, read.Settings.Mode);
            Assert.Equal(new List<float> { 50f, 47.25f }, read.HistoricalHeartsAndMinds);
            USAUnitSavableData unit = Assert.IsType<USAUnitSavableData>(read.SavableObjects[0]);
            Assert.Equal(new PointyHexPoint(1, 2), unit.Position);
            Assert.Equal(3, unit.MovesLeft);
            Assert.Equal(new PointyHexPoint(4, -2), Assert.IsType<MoveMission>(unit.CurrentMission).Target);
            Assert.IsType<EnemyUnitSavableData>(read.SavableObjects[1]);
            Assert.Equal(SavableObjectType.Village, Assert.IsType<VillageSavableData>(read.SavableObjects[2]).ObjectType);
            Assert.True(read.MapInfo[0].Jungle);
            Assert.Equal(new[] { 1, 0 }, read.MapInfo[0].IntelligenceEvents);
        }
    }
}
