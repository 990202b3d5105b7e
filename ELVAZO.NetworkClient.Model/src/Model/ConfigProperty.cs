using System;
using System.Linq;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Represents a property with a oldvalue and a newvalue.
    /// The configuration values will only be saved when the newvalue differs from the oldvalue. (Otherwise it will be ignored)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class ConfigProperty<T>
    {
        /// <summary>
        /// The Oldvalue
        /// </summary>
        public T OldValue { get; set; }

        /// <summary>
        /// The newvalue
        /// </summary>
        public T Value { get; set; }

        public ConfigProperty(T value) {
            this.OldValue = value;
            Value = OldValue;
        }

        public bool HasValue() {
            return this.Value != null;
        }

        /// <summary>
        /// Checks if the new value differs from the oldvalue
        /// </summary>
        /// <returns>Returns true if modified</returns>
        public bool HasChanged() {
            return OldValue != null || Value != null ? !Object.Equals(this.OldValue, this.Value) : false;
        }
        #region Casting

        public static implicit operator T(ConfigProperty<T> value) {
            return value != null ? value.Value : default(T);
        }

        public static implicit operator ConfigProperty<T>(T value) {
            return new ConfigProperty<T>(value);
        }

        public void FromValue(T value) {
            Value = value;
        }

        public T ToValue() {
            return Value;
        }

        #endregion
    }

}
