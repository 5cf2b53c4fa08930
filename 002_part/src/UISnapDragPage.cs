/*
 * Abstract component base that gives a page a readable and writable page number.
 */
using UnityEngine;

public abstract class UISnapDragPage : MonoBehaviour
{
    public int PageNumber { get; set; }
}
