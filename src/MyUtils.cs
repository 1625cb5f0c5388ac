/*
 * Holds one static text and one static sprite, shared across the whole process.
 */
using UnityEngine;
public class MyUtils
{
    public static string _myText;
    public static Sprite _spr;
}
