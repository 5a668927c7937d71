/*
 * Serializable pair of a tool name and an integer tool ID.
 */
using System;

namespace TellaVex;

[Serializable]
public class ToolRandom {

    public string toolName;

    public int toolID;
}
