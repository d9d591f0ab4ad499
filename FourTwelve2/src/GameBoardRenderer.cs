/*
 * Shows a four-row board by stacking one ColorRowRenderer per row in a grid. The first RenderBoard
 * builds the rows; later calls only hand each row the matching row model of the current variant
 * and refresh it. All rows share one ConnectedFieldsProxy, whose composition is set from
 * BoardComposition before each build or redraw. Settings, FontSizes, FbColors and BoardComposition
 * must be set before the first RenderBoard, and the first three are read only at that point.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace FourTwelve2 {
    /// <summary>
    /// Multi purpose row renderer that can be used for displaying:<br />
    /// one game, <br />
    /// a winning player on game over page or for <br />
    /// both rows on the player overview page
    /// </summary>
    public class GameBoardRenderer : ContentView {
        bool _gridPopulated = false;
        private Grid _rootGrid;
        /// <summary>
        /// Cache of variants indexed by the integer value of GameModel, so the enum values must run
        /// from zero up to their count minus one.
        /// </summary>
        GameVariant[] _gameVariants;
        private ColorRowRenderer[] _rowRenderers = new ColorRowRenderer[Game.RowCount];
        private ConnectedFieldsProxy _connectedFieldsProxy = new ConnectedFieldsProxy();

        public FontSizes FontSizes { get; set; }
        public FBColors FbColors { get; set; }
        public GameSettings Settings { get; set; }
        public BoardComposition BoardComposition { get; set; }

        public GameBoardRenderer() {
            _gameVariants = new GameVariant[Enum.GetValues(typeof(GameModel)).Length];
            Content = CreateRoot(); 
        }
        private View CreateRoot() {
            _rootGrid = new Grid();
            return _rootGrid;
        }

        internal void RenderBoard()
        {
            if (!_gridPopulated) {
                _gridPopulated = true;
                PopulateRoot();
            } else {
                RedrawBoard();
            }
        }

        private void RedrawBoard() {
            var v = GetCurrentVariant();
            // Set before the rows refresh, because each row asks the proxy for links while
            // updating its shapes.
            _connectedFieldsProxy.CurrentComposition = BoardComposition; 
            for (var r = 0; r < Game.RowCount; r++) {
                var rowRenderer = _rowRenderers[r];
                var rowModel = v.RowModels[r];
                rowRenderer.RowModel = rowModel;
                rowRenderer.Refresh();
            }
        }

        private void PopulateRoot() {
            GameVariant v = GetCurrentVariant();
            _connectedFieldsProxy.CurrentComposition = BoardComposition;
            Grid grid = _rootGrid;
            grid.RowSpacing = 0;

            GridLength height = new GridLength(1, GridUnitType.Star);
            // Per-row base for field ids, so row 0, column 5 gets id 105 and row 3, column 5 gets
            // 405.
            int[] firstColumnNumbers = { 100, 200, 300, 400 };
            for (var r = 0; r < Game.RowCount; r++) {
                grid.RowDefinitions.Add(new RowDefinition { Height = height });
            }
            for (var r = 0; r < Game.RowCount; r++) {
                var rowRenderer = new ColorRowRenderer(v.RowModels[r], firstColumnNumbers[r], Settings, FontSizes, FbColors, _connectedFieldsProxy);
                _rowRenderers[r] = rowRenderer;
                var rowRoot = rowRenderer.Root;
                grid.Children.Add(rowRoot, 0, r);
            }
        }

        public GameVariant GetCurrentVariant() {
            // Created on the first request for a model and reused afterwards.
            GameVariant v = _gameVariants[(int)BoardComposition.Model];
            if (v == null) {
                _gameVariants[(int)BoardComposition.Model] = v = GameVariants.CreateVariantFor(BoardComposition.Model);
            }
            return v;
        }
    }
}
