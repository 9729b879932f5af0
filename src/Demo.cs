/*
 * Checks whether text typed into an input field is a word stored in a SQLite table, and shows True
 * or False on screen and in the log. Start opens the database once, and ValidCheck reads the
 * field, asks CheckValidWord and passes the result to ToConsole.
 */
using SQLite4Unity3d;
using System.Linq;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Demo : MonoBehaviour {
    private Database ds;
    public Text DebugText;
    public InputField input;

    void Start()
    {
        ds = new Database("words_alpha.sqlite");
    }

    public void ValidCheck()
    {
        bool validWord = CheckValidWord(input.text);
        ToConsole(validWord.ToString());
    }

    private void ToConsole(IEnumerable<Dictionary> words)
    {
        foreach (Dictionary word in words)
        {
            ToConsole(word.ToString());
        }
    }

    private void ToConsole(string msg)
    {
        DebugText.text = msg;
        Debug.Log(msg);
    }

    public bool CheckValidWord(string generatedString)
    {
        if (generatedString != null)
        {
           // The input is lowercased before comparing, so "Apple" matches only a stored row that
           // is exactly "apple"; a null input skips the query and returns false.
           Dictionary returnedWord = ds.Connection.Table<Dictionary>().Where(x => x.Words == generatedString.ToLower()).FirstOrDefault();

            if (returnedWord != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

}
