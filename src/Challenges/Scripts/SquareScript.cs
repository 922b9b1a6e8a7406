/*
 * Stores each square's colour code and its grid index for click handling.
 */
using Lean.Gui;
using UnityEngine;

namespace Challenges.Scripts
{
    public class SquareScript : MonoBehaviour
    {
        public int code;
        public int id;
    }
}
