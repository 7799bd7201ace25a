/*
 * A subclass of the main-thread dispatcher that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class Gui : ExecuteOnMainThread
{

}
