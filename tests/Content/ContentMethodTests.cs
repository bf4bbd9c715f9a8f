using System;
using System.Reflection;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.Content
{
    /// <summary>
    /// Content methods: declared by <see cref="ContentObjectMethodDescriptor"/>s on the content class, implemented by
    /// the runtime class's methods marked with <see cref="ContentObjectMethodAttribute"/>.
    /// </summary>
    public class ContentMethodTests
    {
        internal static readonly ContentObjectMethodDescriptor AddMethod = new ContentObjectMethodDescriptor("Add", new[]
        {
            new ContentObjectMethodArgument(IntProperty.Type, "Amount"),
            new ContentObjectMethodArgument(IntProperty.Type, "Total", ContentObjectMethodArgumentDirection.InOut),
            new ContentObjectMethodArgument(StringProperty.Type, "Text", ContentObjectMethodArgumentDirection.Out)
        }, IntProperty.Type);

        internal static readonly ContentObjectMethodDescriptor IncreaseMethod = new ContentObjectMethodDescriptor("Increase", new[]
        {
            new ContentObjectMethodArgument(IntProperty.Type, "Amount")
        });

        internal static readonly ContentObjectMethodDescriptor ResetMethod = new ContentObjectMethodDescriptor("Reset", null);

        internal static readonly ContentClass CounterClass = new ContentClass("Counter", "TEST.Counter", "A counter", BaseContentClass.Instance, null, new[] { AddMethod, IncreaseMethod, ResetMethod });

        internal static readonly ContentObjectType CounterType = new ContentObjectType("Counter", "TEST.CounterType", CounterClass);

        internal sealed class Counter : RuntimeContentObject
        {
            public Counter(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
                : base(owner, CounterType, id, designTimeObjectIdentificator)
            {
            }

            public int Count { get; private set; }

            [ContentObjectMethod("Add")]
            public int Add(int amount, ref int total, out string text)
            {
                Count += amount;
                total += amount;
                text = "added " + amount;
                return Count;
            }

            [ContentObjectMethod("Increase")]
            public void Increase(int amount)
            {
                if (amount < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(amount));
                }

                Count += amount;
            }
        }

        internal sealed class CounterFactory : ContentObjectFactory
        {
            public CounterFactory() : base(CounterType)
            {
            }

            public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            {
                return new Counter(owner, id, designTimeObjectIdentificator);
            }
        }

        private static Counter CreateCounter()
        {
            var runtime = new RuntimeContent();
            runtime.Register(new CounterFactory());
            return (Counter)runtime.Create(new DesignTimeContent("Show").CreateObject(CounterType));
        }

        [Fact]
        public void Method_Is_Called_With_In_InOut_And_Out_Arguments_Written_Back()
        {
            Counter counter = CreateCounter();
            var args = new object[] { "4", 10, null };

            object result = counter.CallContentMethodInOut("Add", args);

            Assert.Equal(4, result);
            Assert.Equal(4, counter.Count);
            Assert.Equal("4", args[0]);
            Assert.Equal(14, args[1]);
            Assert.Equal("added 4", args[2]);
        }

        [Fact]
        public void Unknown_Unimplemented_And_Failing_Methods_Throw()
        {
            Counter counter = CreateCounter();

            Assert.Null(counter.FindMethodByIdentifier("Nothing"));
            Assert.Throws<MissingMethodException>(() => counter.CallContentMethodInOut("Nothing", new object[0]));
            Assert.False(counter.FindMethodByIdentifier("Reset").IsImplemented);
            Assert.Throws<NotSupportedException>(() => counter.CallContentMethodInOut("Reset", new object[0]));
            Assert.Throws<TargetParameterCountException>(() => counter.CallContentMethodInOut("Increase", new object[0]));
            Assert.Throws<ArgumentOutOfRangeException>(() => counter.CallContentMethodInOut("Increase", new object[] { -1 }));
            Assert.Equal(0, counter.Count);
        }

        [Fact]
        public void Blend_Mode_Initializer_Gives_A_New_Effect_Its_Own_Blend_Method_Object()
        {
            var design = new DesignTimeContent("Show");
            var initializer = new ClassBasedDesignTimeContentObjectInitializer(Torverex.Content.Model.ColorEffects.Effects.BlendedColorEffect.Class);
            initializer.AddPropertyInitializer(BlendedEffect.PropertyNameBlendmode, new DesignTimeContentObjectPropertyInitializer(Torverex.Content.Model.ColorEffects.BlendMethods.NormalColorBlendMethod.Type));
            design.RegisterInitializer(initializer);

            DesignTimeContentObject effect = design.CreateObject(Torverex.Content.Model.ColorEffects.Effects.BlendedColorEffect.Type2D);

            var blendMode = (DesignTimeContentObject)effect.FindPropertyByIdentifier(BlendedEffect.PropertyNameBlendmode).Value;
            Assert.Same(Torverex.Content.Model.ColorEffects.BlendMethods.NormalColorBlendMethod.Type, blendMode.Type);
            Assert.Same(blendMode, design.Find(blendMode.ID));
        }
    }
}
