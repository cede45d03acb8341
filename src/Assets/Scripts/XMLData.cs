/*
 * Empty type taken as a parameter by XMLHelper's load methods.
 */
using UnityEngine;
public class XMLData {
}
