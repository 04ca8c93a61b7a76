/*
 * Mouse event component for Children targets; it adds no members.
 */
using UnityEngine;

using EduUtils.Events;

public class ChildrenSequenceMouseEvent : GenericMouseEvent<Children>
{

}
