/*
 * Tests that each play rule, extension and variant changes how the engine plays. Each test builds
 * an engine from a BoardComposition and feeds field numbers to PlayStep for player 0. It then
 * checks the returned transitions, the game state, the scores and the crosses. Some tests save the
 * game with SerializeGame and read it into a fresh engine through Restored. This checks that the
 * rules and every cross come back unchanged.
 */
using System.Globalization;
using FourTwelve2;
using FourTwelve2.Resources;
using Xunit;

namespace FourTwelve.Tests
{
    /// <summary>The board rules and compositions the game rests on, through the engine.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Starts a game whose composition carries only the given rules, extension and variant, so
        /// each test varies just what it asserts on.
        /// </summary>
        static GameEngine Engine(PlayRules rules, GameExtension extension = GameExtension.None, ExtensionVariant variant = ExtensionVariant.Default)
        {
            var engine = new GameEngine();
            engine.NewGame(new BoardComposition { Extension = extension, Variant = variant, PlayRules = rules });
            return engine;
        }

        /// <summary>
        /// Feeds the fields to PlayStep for player 0 in the given order and drops the transitions,
        /// for steps where only the resulting state matters.
        /// </summary>
        static void Play(GameEngine engine, params int[] fields)
        {
            foreach (int field in fields)
            {
                engine.PlayStep(0, field);
            }
        }

        /// <summary>
        /// The fresh engine gets a game through NewGame first, and the saved string is then read
        /// into it with GameModel.Default as the model argument.
        /// </summary>
        static GameEngine Restored(string saved)
        {
            var engine = new GameEngine();
            engine.NewGame();
            engine.DeserializeFrom(saved, GameModel.Default);
            return engine;
        }

        [Fact]
        public void ClosedRowsEndTheGameAtTheRulesCount()
        {
            // With RowsToGameOver at 1, the first closed row ends the game: five crosses on 100 to
            // 104, then 110 closes the row.
            GameEngine engine = Engine(new PlayRules { RowsToGameOver = 1 });
            Play(engine, 100, 101, 102, 103, 104);
            Assert.Equal(GameTransition.ExtraCross, engine.PlayStep(0, 110));
            Assert.Equal(GameState.GameOver, engine.CurrentState);
            // Once the game is over, a further step yields no transition.
            Assert.Equal(GameTransition.None, engine.PlayStep(0, 200));
        }

        [Fact]
        public void ARowClosesOnlyAfterTheRulesCrosses()
        {
            // Five crosses fall short of six, so 110 does nothing at first, and it closes the row
            // only after 105 is crossed.
            GameEngine engine = Engine(new PlayRules { MinCrossesBeforeCloseRow = 6 });
            Play(engine, 100, 101, 102, 103, 104);
            Assert.Equal(GameTransition.None, engine.PlayStep(0, 110));
            Play(engine, 105);
            Assert.Equal(GameTransition.ExtraCross, engine.PlayStep(0, 110));
            Assert.Equal(36, engine.GetScore(0).RowScores[0]);
            // One closed row here does not end the game.
            Assert.Equal(GameState.GameStarted, engine.CurrentState);
        }

        [Fact]
        public void MissesEndTheGameAtTheRulesCount()
        {
            // Fields in the 900 range are misses, as IsMissedSet on 906 confirms below; the second
            // miss ends the game and leaves a missed score of -10.
            GameEngine engine = Engine(new PlayRules { MissesToGameOver = 2 });
            Play(engine, 900);
            Assert.Equal(GameState.GameStarted, engine.CurrentState);
            Play(engine, 901);
            Assert.Equal(GameState.GameOver, engine.CurrentState);
            Assert.Equal(-10, engine.GetScore(0).MissedScore);
        }

        [Fact]
        public void RulesAndCrossesSurviveTheSavedGame()
        {
            // The last three numbers of the composition string checked below are these rules'
            // values, in the order rows, crosses, misses.
            GameEngine engine = Engine(new PlayRules { RowsToGameOver = 3, MinCrossesBeforeCloseRow = 4, MissesToGameOver = 8 }, GameExtension.Zino, ExtensionVariant.C);
            Play(engine, 104, 105, 106, 107, 110, 300, 906);
            string saved = engine.SerializeGame();

            GameEngine restored = Restored(saved);
            BoardComposition composition = restored.GetBoardComposition(0);
            Assert.Equal("3,0,2,0,3,3,4,8", composition.ToSerializedString());
            // Field 111 was never played but is among the restored crosses, along with an extra
            // score of 6.
            Assert.Equal(new[] { 104, 105, 106, 107, 110, 111 }, restored.GetCrosses(0, 1));
            Assert.True(restored.IsMissedSet(0, 906));
            Assert.Equal(6, restored.GetScore(0).ExtraScore);
            Assert.Equal(engine.GetScore(0).TotalScore, restored.GetScore(0).TotalScore);
            // Serializing the restored game again must give back the same string.
            Assert.Equal(saved, restored.SerializeGame());
        }

        [Fact]
        public void RulesOutOfTheirRangeKeepTheDefaults()
        {
            var composition = new BoardComposition();
            // Values outside the rules' range leave all three rules at their defaults.
            composition.DeserializeFrom("3,1,0,0,0,0,7,9");
            Assert.True(composition.PlayRules.HasDefaultValues());
            // With only two rule values given, the third stays 4, the same misses value the label
            // below shows for rules that leave it unset.
            composition.DeserializeFrom("3,1,0,0,0,4,3");
            Assert.Equal("4,3,4", composition.PlayRules.ToSerializedString());
        }

        [Fact]
        public void TheBoardLabelNamesBoardExtensionVariantAndRules()
        {
            // Setting the resource culture to German fixes the label language for the asserts that
            // follow.
            AppTexts.Culture = new CultureInfo("de-DE");
            Assert.Equal("Standard", new BoardComposition().ToString());
            Assert.Equal("Spielblatt B / Odo-C", new BoardComposition { Model = GameModel.Alt2, Extension = GameExtension.Con2, UserChoiceVariant = ExtensionVariantChoice.C, Variant = ExtensionVariant.C }.ToString());
            // A random variant choice puts "#" before the variant letter.
            Assert.Equal("Spielblatt G / Zino-#D", new BoardComposition { Model = GameModel.Alt7, Extension = GameExtension.Zino, UserChoiceVariant = ExtensionVariantChoice.Rnd, Variant = ExtensionVariant.D }.ToString());
            // The rules appear after the board name, separated by " / ", and each value follows
            // its own symbol.
            Assert.Equal("Standard / 😎1 3•X 😞4", new BoardComposition { PlayRules = new PlayRules { RowsToGameOver = 1, MinCrossesBeforeCloseRow = 3 } }.ToString());
        }

        [Fact]
        public void ALinkedFieldIsCrossedAndTakenBackWithItsPartner()
        {
            // In Con2 variant A, crossing 104 also crosses the linked field 204 on sheet 2, and
            // tapping 104 again takes both back.
            GameEngine engine = Engine(new PlayRules(), GameExtension.Con2, ExtensionVariant.A);
            Assert.Equal(GameTransition.SetConnectedCross, engine.PlayStep(0, 104));
            Assert.Equal(new[] { 204 }, engine.GetCrosses(0, 2));
            Assert.Equal(GameTransition.UndoConnectecCross, engine.PlayStep(0, 104));
            Assert.Empty(engine.GetCrosses(0, 2));

            // The partner taken back takes the field with it; crossed again by hand, it is saved.
            Play(engine, 104, 204, 204);
            // After the round trip, both the hand-crossed 204 and 104 are still set.
            GameEngine restored = Restored(engine.SerializeGame());
            Assert.Equal(new[] { 204 }, restored.GetCrosses(0, 2));
            Assert.Equal(new[] { 104 }, restored.GetCrosses(0, 1));
        }
    }
}
