/*
 * Immutable record grouping five strings with one Action callback, with value equality from record
 * semantics.
 */
using System;
using Avalonia.Controls;

namespace VelraNo.Dialog
{
    public record GuidePayload(
        string TitleKey,
        string PointPrefix,
        string FooterNoteKey,
        string PrimaryLabelKey,
        string SecondaryLabelKey,
        Action PrimaryAction);
}
