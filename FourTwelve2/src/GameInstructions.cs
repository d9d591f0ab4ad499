/*
 * Builds and caches localized game instructions as an ordered list of styled text blocks.
 * GetInstructions maps a culture code to one of four builder methods, and any code it does not
 * match, including null, gets English. Each builder creates a new list of TextBlock items, writes
 * its own lowercase culture code to _lastCulture and stores the list in _blocks. The next call
 * with that same code then returns the stored list instead of rebuilding it. TextBlock is an
 * immutable carrier for a block kind, a run of text, font attributes and a color code, which some
 * renderer consumes in list order.
 */
using System.Collections.Generic;
using System;
using Xamarin.Forms;

namespace FourTwelve2
{
    /// <summary>
    /// Static class, so the cached list and its culture code are one pair shared by every caller in
    /// the process. Each builder overwrites that pair, so switching languages replaces the cached
    /// list rather than adding another one.
    /// </summary>
    public static class GameInstructions
    {
        /// <summary>
        /// Holds the list most recently built by any builder and is null until the first build. A
        /// cache hit hands back this same instance, so a caller that casts it back to List and
        /// changes it also changes what later calls receive.
        /// </summary>
        private static List<TextBlock> _blocks;

        /// <summary>
        /// Written only by the builders, as the lowercase code "de", "nl", "fr" or "en". A caller's
        /// argument counts as a cache hit only when it equals this value under ordinal string
        /// equality.
        /// </summary>
        private static string _lastCulture;

        public static IEnumerable<TextBlock> GetInstructions(string culture)
        {
            // Both conditions are needed. Before any build, _lastCulture is null, so
            // GetInstructions(null) would pass the equality test alone and return a null _blocks.
            // After GetFR has run, "fr" returns the stored list, while "FR" does not equal "fr"
            // and goes on to the switch, which builds the list again.
            if (_blocks != null && _lastCulture == culture) return _blocks;

            // Matching is exact and case-sensitive. Only the all-lowercase or all-uppercase
            // two-letter codes listed here select a translation, so values such as "de-DE", "De"
            // or an empty string fall through to English.
            switch (culture)
            {
                case "de":
                case "DE":
                    return GetDE();
                case "nl":
                case "NL":
                    return GetNL();
                case "fr":
                case "FR":
                    return GetFR();
                default:
                    // The English builder stores "en". A fallback code such as "es" therefore
                    // never equals _lastCulture, and each call with it builds a new English list.
                    return GetEN();
            }
        }

        /// <summary>
        /// Builds the German text as a sequence of sections, each a Title block followed by one or
        /// more Body blocks. The eight sections come in the same order in all four builders. Inside
        /// a paragraph, the text is split into separate Body blocks wherever the formatting
        /// changes. The pieces read as whole sentences only when joined in list order with nothing
        /// inserted between them.
        /// </summary>
        private static IEnumerable<TextBlock> GetDE()
        {
            // Set before the list is built, so until the assignment at the end, _blocks still
            // holds the previous culture's list. Nothing between these two writes calls back into
            // GetInstructions, so the pair matches again by the time the method returns.
            _lastCulture = "de";

            var instr = new List<TextBlock>();
            // Holds a single platform newline per use. A title ends with one, and every title
            // after the first also begins with one. Because each body already ends with a newline,
            // this leaves an empty line before each new heading.
            var nlnl = Environment.NewLine;
            // FontAttributes is a flags enum, and the bitwise OR combines both styles into one
            // value for the emphasized phrases.
            var boldItalic = FontAttributes.Bold | FontAttributes.Italic;

            // The first title has no leading newline, so the rendered text does not start with an
            // empty line.
            instr.Add(new TextBlock(BlockType.Title, $"Allgemein{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Für alle Spielblätter (ohne Erweiterung) gelten die Spielregeln wie im Original. Jede Erweiterung bringt zusätzliche Regeln, die im jeweiligen Abschnitt zu lesen sind.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Spiel auswählen{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Wische nach oben oder unten um ein Spielblatt auszuwählen. Neben dem Spielblatt kann man Erweiterungen konfigurieren. Eventuell erscheint ein Kaufsymbol. Dann muss zuvor das Spielblatt und / oder die Erweiterung gekauft werden.{nlnl}Andernfalls erscheint ein Play-Symbol. Tippe darauf, um das Spiel zu starten.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Undo{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Unter Undo verstehen wir das Zurückziehen von Spielzügen, egal ob Kreuz oder Fehlwurf. Versehentlich getätigte Züge können korrigiert werden, indem man auf das gleiche Feld noch einmal tippt.{nlnl}Diese Funktionalität kann unter Einstellungen jederzeit aktiviert bzw. deaktiviert werden. Standardwert: an.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Odo Erweiterung{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Diese Erweiterung bringt "));
            // Font attributes apply to a whole block, so an emphasized phrase needs its own block,
            // with the sentence split around it. The fragment before it ends with a space, and the
            // fragment after it begins with the space or punctuation that joins them.
            instr.Add(new TextBlock(BlockType.Body, $"verkettete Zahlenfelder", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" mit. Immer dann, wenn ein verkettetes Feld angekreuzt wird, egal welches der beiden, wird automatisch sein Gegenstück mit angekreuzt.{nlnl}Für das von Hand gesetzte Kreuz gelten die allgemeinen Regeln für das Setzen von Kreuzen (= von links nach rechts). Der Vorteil der Verkettung liegt darin, dass das automatisch gesetzte Kreuz Lücken auffüllen kann, die sonst manuell nicht mehr besetzt werden könnten. "));
            // This is the only block in this builder with a non-default color. FontAttributes.None
            // is passed explicitly because the color parameter comes after it by position.
            instr.Add(new TextBlock(BlockType.Body, $"Aber aufgepasst", FontAttributes.None, ColorCode.Emphasize));
            instr.Add(new TextBlock(BlockType.Body, $": das automatisch gesetzte Kreuz führt in seiner horizontalen Reihe dazu, dass links davon keine Kreuze mehr gesetzt werden können mit Ausnahme von verketteten Feldern (falls ihr Gegenstück noch offen ist).{nlnl}Odo enthält "));
            // The Odo variant paragraph takes six blocks here, because "Variante #" and "zufällig"
            // are emphasized separately with plain text between them.
            instr.Add(new TextBlock(BlockType.Body, $"fünf verschiedene Varianten A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". Die "));
            instr.Add(new TextBlock(BlockType.Body, $"Variante #", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" wählt mit jedem Spielbeginn "));
            instr.Add(new TextBlock(BlockType.Body, $"zufällig", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" eine Variante aus A-E aus. Am spannendsten wird es, wenn jeder Spieler eine andere Variante auswählt.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Zino Erweiterung{nlnl}"));
            // The Zino section repeats the Odo variant paragraph block for block, so a wording
            // change in one section has to be copied to the other.
            instr.Add(new TextBlock(BlockType.Body, $"Diese Erweiterung enthält 11 markierte Zahlenfelder. Für diese 11 Zahlenfelder bekommt man Extra-Punkte analog zu einer Reihe.{nlnl}Zino enthält "));
            instr.Add(new TextBlock(BlockType.Body, $"fünf verschiedene Varianten A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". Die "));
            instr.Add(new TextBlock(BlockType.Body, $"Variante #", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" wählt mit jedem Spielbeginn "));
            instr.Add(new TextBlock(BlockType.Body, $"zufällig", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" eine Variante aus A-E aus. Am spannendsten wird es, wenn jeder Spieler eine andere Variante auswählt.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Punkte verstecken{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Die Anzeige der Punkte kann durch tippen auf das Feld mit der Gesamtpunktzahl ein- und ausgeblendet werden.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Zahlen statt Kreuze{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Manchmal möchte man lieber die Zahlen sehen, die bereits angekreuzt sind. Das bietet sich besonders bei Spielblättern mit gemischen Farbreihen an.{nlnl}Unter Einstellungen kann man zwischen Kreuze und Zahlen wechseln. Standardwert: aus.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Spielende{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Das Spiel ist zu Ende, wenn zwei Reihen geschlossen wurden oder wenn ein Spieler alle Fehlwürfe voll hat.{nlnl}"));

            // Caching here makes this list the return value for later calls with exactly "de". The
            // same instance is also returned now, so the first caller and later callers share one
            // object.
            _blocks = instr;
            return instr;
        }

        /// <summary>
        /// Builds the English text in the same section order as the other builders. Unlike German,
        /// the emphasized phrase about random selection is a single bold-italic block, so each
        /// variant paragraph here has four blocks instead of six.
        /// </summary>
        private static IEnumerable<TextBlock> GetEN()
        {
            // This is also what the fallback path stores, so any unmatched culture code leaves
            // "en" as the cached key.
            _lastCulture = "en";

            var instr = new List<TextBlock>();
            var nlnl = Environment.NewLine;
            var boldItalic = FontAttributes.Bold | FontAttributes.Italic;

            instr.Add(new TextBlock(BlockType.Title, $"General{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"For all game boards (without extension) the rules of the game apply as in the original. Each extension brings additional rules, which can be read in the respective section.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Game choice{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Wipe up or down to select a game board. Next to the game board you can configure extensions. A buy symbol may appear. In this case you have to buy the game board and / or the extension first.{nlnl}Otherwise, a play icon will appear. Tap it to start the game.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Undo{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"By undo we mean the withdrawal of moves, whether cross or miss. Moves made by mistake can be corrected by tapping the same square again.{nlnl}This functionality can be activated or deactivated at any time under settings. Default value: on.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Odo Extension{nlnl}"));
            // The Odo section opens with a plain fragment ending in a space, then the emphasized
            // term, then a fragment starting with punctuation, so joining them in order gives one
            // sentence.
            instr.Add(new TextBlock(BlockType.Body, $"This extension brings "));
            instr.Add(new TextBlock(BlockType.Body, $"chained fields", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". Whenever a chained field is checked, no matter which of the two, its counterpart is automatically checked as well.{nlnl}The general rules for placing crosses (= from left to right) apply to crosses placed by hand. The advantage of chained fields is that the automatically set cross can fill gaps that otherwise could not be filled manually. "));
            // This is the only colored block in the English list. The warning phrase uses
            // ColorCode.Emphasize with no font attributes, so the color alone sets it apart.
            instr.Add(new TextBlock(BlockType.Body, $"But be careful", FontAttributes.None, ColorCode.Emphasize));
            instr.Add(new TextBlock(BlockType.Body, $": the automatically placed cross in its horizontal row means that no more crosses can be placed to the left of it except for chained fields (if their counterpart is still open).{nlnl}Odo contains "));
            instr.Add(new TextBlock(BlockType.Body, $"five different variants A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". The "));
            // A single block covers both "variant #" and "randomly". The next fragment therefore
            // starts directly with the verb, where German splits the same phrase across three
            // blocks.
            instr.Add(new TextBlock(BlockType.Body, $"variant # randomly", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" selects a variant from A-E with each start of the game. It becomes most exciting when each player chooses a different variant.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Zino Extension{nlnl}"));
            // The Zino description ends with an unfinished clause that the following emphasized
            // block completes.
            instr.Add(new TextBlock(BlockType.Body, $"This extension contains 11 marked fields. These 11 fields bring extra points like an own row.{nlnl}Zino contains "));
            instr.Add(new TextBlock(BlockType.Body, $"five different variants A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". The "));
            instr.Add(new TextBlock(BlockType.Body, $"variant # randomly", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" selects a variant from A-E with each start of the game. It becomes most exciting when each player chooses a different variant.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Hide points{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"The display of the points can be shown or hidden by tapping on the field with the total score.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Numbers instead of crosses{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Sometimes you would rather see the numbers that are already checked. This is especially useful for game boards with mixed color rows.{nlnl}Under settings you can switch between crosses and numbers. Default value: off.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Game over{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"The game is over when two rows are closed or when one player has reached all the misses.{nlnl}"));

            // The English list becomes the cached pair with "en" and is returned both now and on
            // later matching calls.
            _blocks = instr;
            return instr;
        }

        /// <summary>
        /// Builds the French text, using the same section order and the same block split as German.
        /// "variante #" and "au hasard" are separate emphasized blocks with a plain connecting
        /// fragment between them.
        /// </summary>
        private static IEnumerable<TextBlock> GetFR()
        {
            // Stored in lowercase, so a request with "FR" builds a new list even right after this
            // one.
            _lastCulture = "fr";

            var instr = new List<TextBlock>();
            var nlnl = Environment.NewLine;
            var boldItalic = FontAttributes.Bold | FontAttributes.Italic;

            // The first title again has no leading newline, matching the other builders.
            instr.Add(new TextBlock(BlockType.Title, $"Général{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Pour tous les feuilles de jeu (sans extension), les règles du jeu s'appliquent comme dans l'original. Chaque extension apporte des règles supplémentaires, qui peuvent être lues dans la section correspondante.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Choix du jeu{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Essuyez vers le haut ou vers le bas pour choisir une feuille de jeu. À côté de la feuille de jeu, vous pouvez configurer des extensions. Un symbole d'achat peut apparaître. Dans ce cas, vous devez d'abord acheter la feuille de jeu et/ou l'extension.{nlnl}Sinon, une icône de jeu apparaîtra. Tapez dessus pour démarrer le jeu.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Annuler{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Par annuler, nous entendons le retrait des coups, qu'ils soient croisés ou manqués. Les mouvements effectués par erreur peuvent être corrigés en tapant à nouveau sur la même case.{nlnl}Cette fonctionnalité peut être activée ou désactivée à tout moment dans les paramètres. Valeur par défaut : on.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Extension Odo{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Cette extension apporte des "));
            instr.Add(new TextBlock(BlockType.Body, $"champs enchaînés", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". Chaque fois qu'un champ enchaîné est contrôlé, peu importe lequel des deux, son homologue est automatiquement contrôlé également.{nlnl}Les règles générales de placement des croix (= de gauche à droite) s'appliquent aux croix placées à la main. L'avantage des champs chaînés est que la croix placée automatiquement peut combler des lacunes qui, autrement, ne pourraient pas être comblées manuellement. "));
            // The warning phrase is the only block in this list with the emphasis color, and it
            // keeps default font attributes.
            instr.Add(new TextBlock(BlockType.Body, $"Mais attention", FontAttributes.None, ColorCode.Emphasize));
            instr.Add(new TextBlock(BlockType.Body, $": la croix placée automatiquement dans sa rangée horizontale signifie qu'aucune autre croix ne peut être placée à sa gauche, sauf pour les champs enchaînés (si leur contrepartie est encore ouverte).{nlnl}Odo contient "));
            instr.Add(new TextBlock(BlockType.Body, $"cinq variantes différentes A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". La "));
            // The emphasized fragments rely on the spaces in the neighboring plain blocks, so
            // those leading and trailing spaces must stay when the wording is edited.
            instr.Add(new TextBlock(BlockType.Body, $"variante #", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" sélectionne "));
            instr.Add(new TextBlock(BlockType.Body, $"au hasard", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" une variante de A à E à chaque début de partie. Le jeu devient plus passionnant lorsque chaque joueur choisit une variante différente.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Extension Zino{nlnl}"));
            // The Zino section reuses the Odo variant paragraph structure block for block.
            instr.Add(new TextBlock(BlockType.Body, $"Cette extension apporte 11 champs entourés. Pour ces 11 champs, on obtient des points supplémentaires de la même manière que pour une ligne.{nlnl}Zino contient "));
            instr.Add(new TextBlock(BlockType.Body, $"cinq variantes différentes A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". La "));
            instr.Add(new TextBlock(BlockType.Body, $"variante #", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" sélectionne "));
            instr.Add(new TextBlock(BlockType.Body, $"au hasard", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" une variante de A à E à chaque début de partie. Le jeu devient plus passionnant lorsque chaque joueur choisit une variante différente.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Points à cacher{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"L'affichage des points peut être affiché ou masqué en tapant sur le champ avec le score total.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Des nombres au lieu de croix{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Parfois, vous préférez voir les chiffres qui sont déjà vérifiés. Cela est particulièrement utile pour les plateaux de jeu avec des lignes de couleurs mélangées.{nlnl}Dans les paramètres, vous pouvez passer des croix aux chiffres. Valeur par défaut : désactivé.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Fin du jeu{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Le jeu est terminé lorsque deux lignes sont fermées ou lorsqu'un joueur a atteint toutes les lignes manquantes.{nlnl}"));

            // The French list becomes the cached pair with "fr" and is returned now and on later
            // calls with exactly that code.
            _blocks = instr;
            return instr;
        }

        /// <summary>
        /// Builds the Dutch text, using the same section order and block split as German and
        /// French. Both variant paragraphs use three emphasized fragments joined by plain
        /// fragments.
        /// </summary>
        private static IEnumerable<TextBlock> GetNL()
        {
            // Stored in lowercase, so only "nl" reuses the cached list, while "NL" rebuilds it.
            _lastCulture = "nl";

            var instr = new List<TextBlock>();
            var nlnl = Environment.NewLine;
            var boldItalic = FontAttributes.Bold | FontAttributes.Italic;

            // The first title has no leading newline, like the first title in the other three
            // builders.
            instr.Add(new TextBlock(BlockType.Title, $"Algemeen{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Voor alle borden (zonder extensie) gelden de regels van het spel zoals in het origineel. Elke uitbreiding brengt extra regels met zich mee, die in de betreffende sectie te lezen zijn.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Selectie van het spel{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Veeg omhoog of omlaag om een bord te selecteren. Naast het bord kunt u extensies configureren. Er kan een koopsymbool verschijnen. In dit geval moet u eerst het bord en/of de extensie kopen.{nlnl}Anders verschijnt er een afspeelpictogram. Tik erop om het spel te starten.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Maak  ongedaan{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Met ongedaan maken bedoelen we het terugtrekken van bewegingen, of het nu gaat om een kruis of een misser. Verkeerde zetten kunnen worden gecorrigeerd door opnieuw op hetzelfde veld te tikken.{nlnl}Deze functionaliteit kan op elk moment onder instellingen worden geactiveerd of gedeactiveerd. Standaardwaarde: aan.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Odo Plugin{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Deze plugin brengt "));
            instr.Add(new TextBlock(BlockType.Body, $"geketende velden", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". Wanneer een geketend veld wordt aangevinkt, ongeacht welk van de twee, wordt de tegenhanger ervan automatisch ook aangevinkt.{nlnl}De algemene regels voor het plaatsen van kruizen (= van links naar rechts) zijn van toepassing op met de hand geplaatste kruizen. Het voordeel van geketende velden is dat het automatisch ingestelde kruis leemtes kan opvullen die anders niet handmatig konden worden ingevuld. "));
            // The warning phrase is the only block in this list with ColorCode.Emphasize, and it
            // keeps default font attributes.
            instr.Add(new TextBlock(BlockType.Body, $"Maar wees voorzichtig", FontAttributes.None, ColorCode.Emphasize));
            instr.Add(new TextBlock(BlockType.Body, $": het automatisch geplaatste kruis in zijn horizontale rij betekent dat er geen kruisjes meer links ervan kunnen worden geplaatst, behalve voor geketende velden (als hun tegenhanger nog open is).{nlnl}Odo bevat "));
            instr.Add(new TextBlock(BlockType.Body, $"vijf verschillende varianten A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". De "));
            // This bold-italic fragment is followed by a plain connecting phrase and then a second
            // emphasized word, so all three must stay in this order.
            instr.Add(new TextBlock(BlockType.Body, $"variant #", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" selecteert bij elk begin van het spel "));
            instr.Add(new TextBlock(BlockType.Body, $"willekeurig", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" een variant uit A-E. Het wordt het spannendst als elke speler een andere variant kiest.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Zino Plugin{nlnl}"));
            // The Zino paragraph ends in an unfinished clause that the next emphasized block
            // completes.
            instr.Add(new TextBlock(BlockType.Body, $"Deze uitbreiding brengt 11 omringde velden. Voor deze 11 velden worden extra punten verkregen op dezelfde manier als voor een lijn.{nlnl}Zino bevat "));
            instr.Add(new TextBlock(BlockType.Body, $"vijf verschillende varianten A-E", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $". De "));
            instr.Add(new TextBlock(BlockType.Body, $"variant #", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" selecteert bij elk begin van het spel "));
            instr.Add(new TextBlock(BlockType.Body, $"willekeurig", boldItalic));
            instr.Add(new TextBlock(BlockType.Body, $" een variant uit A-E. Het wordt het spannendst als elke speler een andere variant kiest.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Verbergingspunten{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"De weergave van de punten kan worden getoond of verborgen door op het veld met de totaalscore te tikken.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Getallen in plaats van kruizen{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Soms zie je liever de nummers die al gecontroleerd zijn. Dit is vooral handig voor borden met gemengde kleurenrijen.{nlnl}Onder instellingen kunt u schakelen tussen kruisjes en getallen. Standaardwaarde: uit.{nlnl}"));
            instr.Add(new TextBlock(BlockType.Title, $"{nlnl}Het spel is voorbij{nlnl}"));
            instr.Add(new TextBlock(BlockType.Body, $"Het spel is afgelopen als twee rijen zijn gesloten of als één speler alle missers heeft bereikt.{nlnl}"));

            // The Dutch list becomes the cached pair with "nl" and is returned both now and on
            // later matching calls.
            _blocks = instr;
            return instr;
        }
    }

    /// <summary>
    /// An immutable carrier for one styled run of instruction text. All four fields are readonly,
    /// are set only by the constructor and are exposed unchanged by the properties. The class is
    /// sealed, so a subclass cannot add mutable state to an instance shared through the cached
    /// list.
    /// </summary>
    public sealed class TextBlock
    {
        private readonly BlockType blockType;
        private readonly string text;
        private readonly FontAttributes fontAttributes;
        private readonly ColorCode color;

        /// <summary>
        /// Font attributes and color have defaults, so plain blocks need only a kind and text.
        /// Styled blocks pass attributes, and colored blocks must also pass attributes because the
        /// color comes after them by position. Text is stored exactly as given, with no check for
        /// null or empty.
        /// </summary>
        public TextBlock
        (
            BlockType blockType,
            string text,
            FontAttributes fontAttributes = FontAttributes.None,
            ColorCode color = ColorCode.Default
        )
        {
            this.blockType = blockType;
            this.text = text;
            this.fontAttributes = fontAttributes;
            this.color = color;
        }

        /// <summary>
        /// Tells a renderer whether the run is a heading or body text. The builders use only these
        /// two kinds.
        /// </summary>
        public BlockType BlockType => blockType;

        /// <summary>
        /// Holds the raw run, including any leading or trailing newlines and spaces that separate
        /// it from neighboring blocks. Trimming it would run sections and sentences together.
        /// </summary>
        public string Text => text;

        /// <summary>
        /// Holds the flags value, either None or a combination such as Bold with Italic, exactly as
        /// passed in.
        /// </summary>
        public FontAttributes FontAttributes => fontAttributes;

        /// <summary>
        /// Holds the color code. Every block gets the default except the one emphasized warning
        /// phrase in each language.
        /// </summary>
        public ColorCode Color => color;
    }
}
