/*
 * Holds GUID strings used as identifiers: one for the tab screen that hosts extensions, and three
 * for card authentication tiles.
 */
namespace NorteNor.OBVIZA.Cards
{
    static class CardsKnownIds
    {
        public const string TabScreen = "A390062D-0D02-4256-9752-3802EDC0DD5D";

        public const string SmartCardAuthenticationTile = "509722A4-ECCB-4A43-A601-AD16CFCFD3D7";
        public const string ContactlessCardAuthenticationTile = "7DD35A00-C08F-43AE-9ED1-6F015E18242C";
        public const string ProximityCardAuthenticationTile = "395E5D5E-FA70-4890-A97E-07E4522F55E3";
    }
}
