namespace PocketCompendium.Core.Settings;

/// <summary>Lets the settings window drive a ChoiceSetting without knowing its enum.</summary>
public interface IChoiceSetting
{
    string Label { get; }
    string Help { get; }
    int OptionCount { get; }
    string OptionLabel(int index);
    int SelectedIndex { get; set; }
}
