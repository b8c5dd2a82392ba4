/*
 * Converts PointyHexPoint grid coordinates to and from JSON objects for JsonFx, storing each as an
 * object with integer "x" and "y" members. CanConvert accepts only that exact type, and both read
 * and write throw for any other type.
 */
using Gamelogic.Grids;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Vietnam.GameSystems
{
    public class PointyHexPointConverter : JsonConverter
    {
        public PointyHexPointConverter()
        {
        }

        public override bool CanConvert(Type type)
        {
            return type == typeof(PointyHexPoint);
        }

        public override object ReadJson(Type type, Dictionary<string, object> values)
        {
            if (type == typeof(PointyHexPoint))
            {
                // Convert.ToInt32 accepts whatever numeric type the reader produced for each
                // member; a missing "x" or "y" key makes the dictionary indexer throw
                // KeyNotFoundException.
                return new PointyHexPoint(Convert.ToInt32(values["x"]), Convert.ToInt32(values["y"]));
            }
            else
            {
                throw new NotImplementedException("Can only read PointyHexPoint. Not objects of type " + type);
            }
        }

        public override Dictionary<string, object> WriteJson(Type type, object value)
        {
            if (type == typeof(PointyHexPoint))
            {
                PointyHexPoint hexPoint = (PointyHexPoint)value;
                Dictionary<string, object> values = new Dictionary<string, object>();
                values.Add("x", hexPoint.X);
                values.Add("y", hexPoint.Y);
                return values;
            }
            else
            {
                throw new NotImplementedException("Can only write PointyHexPoint. Not objects of type " + type);
            }
        }
    }
}
