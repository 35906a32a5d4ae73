/*
 * Declares GameModel, an empty class with no fields or methods.
 */
using System.Xml.XPath;
using UnityEngine;

public class GameModel
{
}
