namespace Library {
/// <summary>
/// An entry of a field's drop-down list: text is what the list shows, data what the field keeps.
/// </summary>
public class DataListItem {
	public string text;
	public object data;

	public DataListItem (string text, object data) {
		this.text = text;
		this.data = data;
	}
	public override string ToString () {
		return text;
	}
}
}
