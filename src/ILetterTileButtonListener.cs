/// <summary>
/// Told when a letter tile button of type T is clicked.
/// </summary>
public interface ILetterTileButtonListener<T> {
    void OnClick(T tile);

    string name { get; }
}
