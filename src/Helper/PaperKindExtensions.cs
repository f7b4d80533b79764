/*
 * Translates paper sizes between the WPF print ticket enumeration PageMediaSizeName and the
 * System.Drawing PaperKind enumeration through one shared table of pairs. ToPaperKind searches the
 * table by size name and ToPageMediaSizeName searches it by paper kind, so one entry serves both
 * directions. Each lookup is a linear scan in table order that returns the first match. A size
 * absent from the table falls back to PaperKind.Custom in one direction and
 * PageMediaSizeName.Unknown in the other. Neither method keeps state, so the two can be called in
 * any order and from any caller.
 */
using System.Drawing.Printing;
using System.Printing;

namespace AlvoLio.Helper
{
    /// <summary>
    /// Converts between the print ticket's paper names and the paper kinds the print preview lists.
    /// </summary>
    public static class PaperKindExtensions
    {
        /// <summary>
        /// Each paper size under its name in both enumerations; sizes that only one of them knows
        /// are left out.
        /// </summary>
        private static readonly (PageMediaSizeName Name, PaperKind Kind)[] Papers =
        {
            (PageMediaSizeName.ISOA2, PaperKind.A2),
            (PageMediaSizeName.ISOA3, PaperKind.A3),
            (PageMediaSizeName.ISOA3Rotated, PaperKind.A3Rotated),
            (PageMediaSizeName.ISOA3Extra, PaperKind.A3Extra),
            (PageMediaSizeName.ISOA4, PaperKind.A4),
            (PageMediaSizeName.ISOA4Rotated, PaperKind.A4Rotated),
            (PageMediaSizeName.ISOA4Extra, PaperKind.A4Extra),
            (PageMediaSizeName.ISOA5, PaperKind.A5),
            (PageMediaSizeName.ISOA5Rotated, PaperKind.A5Rotated),
            (PageMediaSizeName.ISOA5Extra, PaperKind.A5Extra),
            (PageMediaSizeName.ISOA6, PaperKind.A6),
            (PageMediaSizeName.ISOA6Rotated, PaperKind.A6Rotated),
            (PageMediaSizeName.ISOB4, PaperKind.IsoB4),
            (PageMediaSizeName.ISOB4Envelope, PaperKind.B4Envelope),
            (PageMediaSizeName.ISOB5Envelope, PaperKind.B5Envelope),
            (PageMediaSizeName.ISOB5Extra, PaperKind.B5Extra),
            (PageMediaSizeName.ISOC3Envelope, PaperKind.C3Envelope),
            (PageMediaSizeName.ISOC4Envelope, PaperKind.C4Envelope),
            (PageMediaSizeName.ISOC5Envelope, PaperKind.C5Envelope),
            (PageMediaSizeName.ISOC6Envelope, PaperKind.C6Envelope),
            (PageMediaSizeName.ISOC6C5Envelope, PaperKind.C65Envelope),
            (PageMediaSizeName.ISODLEnvelope, PaperKind.DLEnvelope),
            (PageMediaSizeName.JISB4, PaperKind.B4),
            (PageMediaSizeName.JISB4Rotated, PaperKind.B4JisRotated),
            (PageMediaSizeName.JISB5, PaperKind.B5),
            (PageMediaSizeName.JISB5Rotated, PaperKind.B5JisRotated),
            (PageMediaSizeName.JISB6, PaperKind.B6Jis),
            (PageMediaSizeName.JISB6Rotated, PaperKind.B6JisRotated),
            (PageMediaSizeName.JapanHagakiPostcard, PaperKind.JapanesePostcard),
            (PageMediaSizeName.JapanHagakiPostcardRotated, PaperKind.JapanesePostcardRotated),
            (PageMediaSizeName.JapanDoubleHagakiPostcard, PaperKind.JapaneseDoublePostcard),
            (PageMediaSizeName.JapanDoubleHagakiPostcardRotated, PaperKind.JapaneseDoublePostcardRotated),
            (PageMediaSizeName.JapanKaku2Envelope, PaperKind.JapaneseEnvelopeKakuNumber2),
            (PageMediaSizeName.JapanKaku2EnvelopeRotated, PaperKind.JapaneseEnvelopeKakuNumber2Rotated),
            (PageMediaSizeName.JapanKaku3Envelope, PaperKind.JapaneseEnvelopeKakuNumber3),
            (PageMediaSizeName.JapanKaku3EnvelopeRotated, PaperKind.JapaneseEnvelopeKakuNumber3Rotated),
            (PageMediaSizeName.JapanChou3Envelope, PaperKind.JapaneseEnvelopeChouNumber3),
            (PageMediaSizeName.JapanChou3EnvelopeRotated, PaperKind.JapaneseEnvelopeChouNumber3Rotated),
            (PageMediaSizeName.JapanChou4Envelope, PaperKind.JapaneseEnvelopeChouNumber4),
            (PageMediaSizeName.JapanChou4EnvelopeRotated, PaperKind.JapaneseEnvelopeChouNumber4Rotated),
            (PageMediaSizeName.JapanYou4Envelope, PaperKind.JapaneseEnvelopeYouNumber4),
            (PageMediaSizeName.JapanYou4EnvelopeRotated, PaperKind.JapaneseEnvelopeYouNumber4Rotated),
            (PageMediaSizeName.NorthAmerica9x11, PaperKind.Standard9x11),
            (PageMediaSizeName.NorthAmerica10x11, PaperKind.Standard10x11),
            (PageMediaSizeName.NorthAmerica10x14, PaperKind.Standard10x14),
            (PageMediaSizeName.NorthAmerica11x17, PaperKind.Standard11x17),
            (PageMediaSizeName.NorthAmericaCSheet, PaperKind.CSheet),
            (PageMediaSizeName.NorthAmericaDSheet, PaperKind.DSheet),
            (PageMediaSizeName.NorthAmericaESheet, PaperKind.ESheet),
            (PageMediaSizeName.NorthAmericaExecutive, PaperKind.Executive),
            (PageMediaSizeName.NorthAmericaGermanLegalFanfold, PaperKind.GermanLegalFanfold),
            (PageMediaSizeName.NorthAmericaGermanStandardFanfold, PaperKind.GermanStandardFanfold),
            (PageMediaSizeName.NorthAmericaLegal, PaperKind.Legal),
            (PageMediaSizeName.NorthAmericaLegalExtra, PaperKind.LegalExtra),
            (PageMediaSizeName.NorthAmericaLetter, PaperKind.Letter),
            (PageMediaSizeName.NorthAmericaLetterRotated, PaperKind.LetterRotated),
            (PageMediaSizeName.NorthAmericaLetterExtra, PaperKind.LetterExtra),
            (PageMediaSizeName.NorthAmericaLetterPlus, PaperKind.LetterPlus),
            (PageMediaSizeName.NorthAmericaMonarchEnvelope, PaperKind.MonarchEnvelope),
            (PageMediaSizeName.NorthAmericaNote, PaperKind.Note),
            (PageMediaSizeName.NorthAmericaNumber9Envelope, PaperKind.Number9Envelope),
            (PageMediaSizeName.NorthAmericaNumber10Envelope, PaperKind.Number10Envelope),
            (PageMediaSizeName.NorthAmericaNumber11Envelope, PaperKind.Number11Envelope),
            (PageMediaSizeName.NorthAmericaNumber12Envelope, PaperKind.Number12Envelope),
            (PageMediaSizeName.NorthAmericaNumber14Envelope, PaperKind.Number14Envelope),
            (PageMediaSizeName.NorthAmericaPersonalEnvelope, PaperKind.PersonalEnvelope),
            (PageMediaSizeName.NorthAmericaQuarto, PaperKind.Quarto),
            (PageMediaSizeName.NorthAmericaStatement, PaperKind.Statement),
            (PageMediaSizeName.NorthAmericaSuperA, PaperKind.APlus),
            (PageMediaSizeName.NorthAmericaSuperB, PaperKind.BPlus),
            (PageMediaSizeName.NorthAmericaTabloid, PaperKind.Tabloid),
            (PageMediaSizeName.NorthAmericaTabloidExtra, PaperKind.TabloidExtra),
            (PageMediaSizeName.OtherMetricA4Plus, PaperKind.A4Plus),
            (PageMediaSizeName.OtherMetricFolio, PaperKind.Folio),
            (PageMediaSizeName.OtherMetricInviteEnvelope, PaperKind.InviteEnvelope),
            (PageMediaSizeName.OtherMetricItalianEnvelope, PaperKind.ItalyEnvelope),
            (PageMediaSizeName.PRC16K, PaperKind.Prc16K),
            (PageMediaSizeName.PRC16KRotated, PaperKind.Prc16KRotated),
            (PageMediaSizeName.PRC32K, PaperKind.Prc32K),
            (PageMediaSizeName.PRC32KRotated, PaperKind.Prc32KRotated),
            (PageMediaSizeName.PRC32KBig, PaperKind.Prc32KBig),
            (PageMediaSizeName.PRC1Envelope, PaperKind.PrcEnvelopeNumber1),
            (PageMediaSizeName.PRC1EnvelopeRotated, PaperKind.PrcEnvelopeNumber1Rotated),
            (PageMediaSizeName.PRC2Envelope, PaperKind.PrcEnvelopeNumber2),
            (PageMediaSizeName.PRC2EnvelopeRotated, PaperKind.PrcEnvelopeNumber2Rotated),
            (PageMediaSizeName.PRC3Envelope, PaperKind.PrcEnvelopeNumber3),
            (PageMediaSizeName.PRC3EnvelopeRotated, PaperKind.PrcEnvelopeNumber3Rotated),
            (PageMediaSizeName.PRC4Envelope, PaperKind.PrcEnvelopeNumber4),
            (PageMediaSizeName.PRC4EnvelopeRotated, PaperKind.PrcEnvelopeNumber4Rotated),
            (PageMediaSizeName.PRC5Envelope, PaperKind.PrcEnvelopeNumber5),
            (PageMediaSizeName.PRC5EnvelopeRotated, PaperKind.PrcEnvelopeNumber5Rotated),
            (PageMediaSizeName.PRC6Envelope, PaperKind.PrcEnvelopeNumber6),
            (PageMediaSizeName.PRC6EnvelopeRotated, PaperKind.PrcEnvelopeNumber6Rotated),
            (PageMediaSizeName.PRC7Envelope, PaperKind.PrcEnvelopeNumber7),
            (PageMediaSizeName.PRC7EnvelopeRotated, PaperKind.PrcEnvelopeNumber7Rotated),
            (PageMediaSizeName.PRC8Envelope, PaperKind.PrcEnvelopeNumber8),
            (PageMediaSizeName.PRC8EnvelopeRotated, PaperKind.PrcEnvelopeNumber8Rotated),
            (PageMediaSizeName.PRC9Envelope, PaperKind.PrcEnvelopeNumber9),
            (PageMediaSizeName.PRC9EnvelopeRotated, PaperKind.PrcEnvelopeNumber9Rotated),
            (PageMediaSizeName.PRC10Envelope, PaperKind.PrcEnvelopeNumber10),
            (PageMediaSizeName.PRC10EnvelopeRotated, PaperKind.PrcEnvelopeNumber10Rotated),
        };

        /// <summary>
        /// Gets the paper kind of the size, or Custom when no paper kind names it.
        /// </summary>
        /// <param name="sizeName">The size name.</param>
        /// <returns></returns>
        public static PaperKind ToPaperKind(this PageMediaSizeName sizeName)
        {
            // Linear scan over the table in declaration order; the first pair whose name equals
            // sizeName decides the result, so entry order is what settles any lookup.
            foreach (var paper in Papers)
            {
                // Enum equality compares the underlying values. Example: ISOA4 finds the pair
                // (ISOA4, A4) and returns A4. JISB4 returns B4 while ISOB4 returns IsoB4, so the
                // two B4 families stay distinct.
                if (paper.Name == sizeName)
                {
                    // Returns at the first hit, and later entries are not examined.
                    return paper.Kind;
                }
            }

            // Reached for any size name the table lacks, including PageMediaSizeName.Unknown
            // itself. The reverse method produces Unknown for Custom, so the two fallbacks map
            // onto each other. A size missing from the table therefore makes a round trip that
            // ends at Unknown, not at the size it started from.
            return PaperKind.Custom;
        }

        /// <summary>
        /// Gets the size name of the paper kind, or Unknown when no size name names it.
        /// </summary>
        /// <param name="paperKind">The paper kind.</param>
        /// <returns></returns>
        public static PageMediaSizeName ToPageMediaSizeName(this PaperKind paperKind)
        {
            // Same scan keyed on the paper kind; because both methods read the one table, adding a
            // pair makes that size convertible in both directions at once.
            foreach (var paper in Papers)
            {
                // Example: PaperKind.B4 matches (JISB4, B4) and gives JISB4, while PaperKind.IsoB4
                // gives ISOB4. Custom appears in no pair and finds nothing.
                if (paper.Kind == paperKind)
                {
                    // For a listed pair the conversions undo each other. A4Rotated gives
                    // ISOA4Rotated here, and ToPaperKind of ISOA4Rotated returns A4Rotated again.
                    return paper.Name;
                }
            }

            // Returned for Custom and for every other paper kind that has no pair, so callers
            // should expect Unknown rather than an exception for sizes the table leaves out.
            return PageMediaSizeName.Unknown;
        }
    }
}
