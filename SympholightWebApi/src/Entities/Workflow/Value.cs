/*
 * Presents a workflow value block to the web API and forwards all typed get and set calls to the
 * wrapped block. MVC binds it through ValueEntityBinder, which populates it from the JSON request
 * body. The write-only InPortValue lets a body such as {"InPortValue":"5"} set the block's value
 * from a string, while OutPortValue reports the current value as a string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Torverex.Contracts.Workflow;

using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace SympholightWebApi.Entities.Workflow
{
	[ModelBinder(BinderType = typeof(ValueEntityBinder))]
	public class Value : IValueRuntimeBlock
	{
		private readonly IValueRuntimeBlock _valueRuntimeBlock;

		public Value(IValueRuntimeBlock valueRuntimeBlock)
		{
			_valueRuntimeBlock = valueRuntimeBlock;
		}

		[ReadOnly(true)]
		public string OutPortValue => _valueRuntimeBlock.GetValueAsString();

		[ReadOnly(false)]
		public string InPortValue
		{
			// Has no getter, so serializing this wrapper leaves it out and only incoming JSON uses
			// it.
			set => _valueRuntimeBlock.SetValueAsString(value);
		}

		[ReadOnly(true)]
		public string ValueType => _valueRuntimeBlock.ValueType;

        [ReadOnly(true)]
        public string DisplayName => _valueRuntimeBlock.DisplayName;

        [ReadOnly(true)]
        public Guid Id => _valueRuntimeBlock.Id;

        [ReadOnly(true)]
        public string Type => _valueRuntimeBlock.Type;

        [JsonIgnore]
        public IEnumerable<IRuntimePort> Ports { get; }

		[JsonIgnore]
		public IEnumerable<IRuntimeBlockProperty> Properties { get; }
		
		/// <summary>
		/// These typed methods forward unchanged to the wrapped block, so conversion rules and the
		/// handling of mismatched types belong to the block.
		/// </summary>
		public Type GetValueType() => _valueRuntimeBlock.GetValueType();

		public void SetValueAsObject(object value) => _valueRuntimeBlock.SetValueAsObject(value);

		public void SetValueAsString(string value) => _valueRuntimeBlock.SetValueAsString(value);

		public void SetValueAsBool(bool value) => _valueRuntimeBlock.SetValueAsBool(value);

		public void SetValueAsLong(long value) => _valueRuntimeBlock.SetValueAsLong(value);

		public void SetValueAsDouble(double value) => _valueRuntimeBlock.SetValueAsDouble(value);

		public void SetValueAsDateTime(DateTime value) => _valueRuntimeBlock.SetValueAsDateTime(value);

		public object GetValueAsObject() => _valueRuntimeBlock.GetValueAsObject();

		public string GetValueAsString() => _valueRuntimeBlock.GetValueAsString();

		public bool GetValueAsBool() => _valueRuntimeBlock.GetValueAsBool();

		public long GetValueAsLong() => _valueRuntimeBlock.GetValueAsLong();

		public double GetValueAsDouble() => _valueRuntimeBlock.GetValueAsDouble();

		public DateTime GetValueAsDateTime() => _valueRuntimeBlock.GetValueAsDateTime();
	}
}
