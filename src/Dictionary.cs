/*
 * Row type for word lookups; each row holds one word, keyed by its text.
 */
using SQLite4Unity3d;
using System.Collections.Generic;

public class Dictionary{

    public Dictionary() {
    }

    [PrimaryKey]
    public string Words { get; set; }

    public override string ToString()
    {
        return string.Format("{0}", Words);
    }
}
