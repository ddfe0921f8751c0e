/*
 * Immutable record that pairs an icon string with a display label.
 */
namespace CaptainsDeckhand.ViewModels;
public sealed record NavigationItem(string Icon,string Label);
