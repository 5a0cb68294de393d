/*
 * Defines field types and contracts for destructible objects and for map controls answering field,
 * hover-triangle and elevation queries.
 */
using UnityEngine;

public enum FieldType : byte
{
    Grass, Sand, Field, Forest, Snow, Airport, Factory, Town, City, Capital
}

public interface IExplodable
{
    void setDestructionLevel(int level);
    GameObject getObject();
}

public interface IMapControl
{
    void addField(int x, int y);
    void updateObject(MapField field, string name = null);
    MapField getFieldByTriangleIdx(int chunk_x, int chunk_y, int idx);
    float getElevation(float x, float y);
}
