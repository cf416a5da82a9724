namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.Xml;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using EngineStandIn;
    using MontageEditor;
    using Xunit;

    /// <summary>
    /// The montage editor (part 010): which objects the editor model manager offers it for. The
    /// editor's model and view build WPF elements, which do not load here.
    /// </summary>
    public class MontageEditorTests : IDisposable
    {
        /// <summary>
        /// An engine object as the engine hands it out: it answers the members given by name (getters
        /// as "get_Name", overloads by one name), is the interfaces given, and As of one of those
        /// interfaces gives itself.
        /// </summary>
        private class EngineObject : RealProxy, IRemotingTypeInfo
        {
            private readonly Dictionary<string, Func<object[], object>> _members;
            private readonly Type[] _interfaces;

            private EngineObject(Type[] interfaces, Dictionary<string, Func<object[], object>> members)
                : base(interfaces[0])
            {
                _interfaces = interfaces;
                _members = members;
            }

            public static T Make<T>(Dictionary<string, Func<object[], object>> members, params Type[] more)
            {
                List<Type> interfaces = new List<Type> { typeof(T) };
                interfaces.AddRange(more);
                return (T)new EngineObject(interfaces.ToArray(), members ?? new Dictionary<string, Func<object[], object>>()).GetTransparentProxy();
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return Array.Exists(_interfaces, t => fromType.IsAssignableFrom(t));
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object result;
                Func<object[], object> member;
                if (call.MethodName == "As")
                {
                    Type asked = ((MethodInfo)call.MethodBase).GetGenericArguments()[0];
                    result = CanCastTo(asked, null) ? GetTransparentProxy() : null;
                }
                else if (_members.TryGetValue(call.MethodName, out member))
                    result = member(call.Args);
                else
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private static readonly OperatorId MontageOperator = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        private static readonly OperatorId FilterOperator = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        private static readonly OperatorId UnknownOperator = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());

        private readonly IOperatorManager _engineOperators = PublicInterface.Get<IOperatorManager>();
        private readonly IOperatorManager _operators;
        private readonly MontageEditorModelFactory _factory = new MontageEditorModelFactory();

        /// <summary>
        /// The engine's operator manager knows the montage operator by its ID, the filter by its ID,
        /// and an operator that it knows by no ID by its property XML (a root element "Montage").
        /// </summary>
        public MontageEditorTests()
        {
            _operators = EngineObject.Make<IOperatorManager>(new Dictionary<string, Func<object[], object>>
            {
                { "GetOperatorTypeDescription", args =>
                    {
                        XmlDocument xml = args[0] as XmlDocument;
                        OperatorCategory category;
                        if (xml != null)
                            category = xml.DocumentElement.Name == "Montage" ? OperatorCategory.Montage : OperatorCategory.Unknown;
                        else if (args[0].Equals(MontageOperator))
                            category = OperatorCategory.Montage;
                        else if (args[0].Equals(FilterOperator))
                            category = OperatorCategory.Filter;
                        else
                            return null;
                        return EngineObject.Make<IOperatorTypeDescription>(new Dictionary<string, Func<object[], object>> { { "get_Category", a => category } });
                    }
                },
            });
            PublicInterface.Publish(_operators);
        }

        public void Dispose()
        {
            PublicInterface.Revoke(_operators);
            if (_engineOperators != null)
                PublicInterface.Publish(_engineOperators);
        }

        /// <summary>
        /// A clip whose primary input (video) operator is the one given, with that operator's
        /// property XML; further interfaces (IEffect) as given.
        /// </summary>
        private static IObjectSnapshot Clip(OperatorId op, string propertyXml = "<Filter/>", params Type[] more)
        {
            IOperatorProperty property = EngineObject.Make<IOperatorProperty>(new Dictionary<string, Func<object[], object>> { { "get_ID", a => op } });
            List<Type> interfaces = new List<Type> { typeof(IAccessProperty) };
            interfaces.AddRange(more);
            return EngineObject.Make<IObjectSnapshot>(new Dictionary<string, Func<object[], object>>
            {
                { "GetProperty", a => (SourceCategories)a[0] == SourceCategories.Video ? property : null },
                { "GetFullPropertyXML", a =>
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(propertyXml);
                        return doc;
                    }
                },
            }, interfaces.ToArray());
        }

        private static IDocument DocumentWith(IObjectSnapshot clip)
        {
            return EngineObject.Make<IDocument>(new Dictionary<string, Func<object[], object>> { { "GetObject", a => clip } });
        }

        private static readonly ID ClipId = new ObjectIdentifier(1, 1);

        [Fact]
        public void TheEditorModelManagerOffersTheMontageEditorForAMontageClipOnly()
        {
            EditorModelManager manager = new EditorModelManager();
            manager.RegisterEditorModel(_factory);

            Assert.Equal(new IEditorModelFactory[] { _factory }, manager.GetMatchingEditors(new ObjectsInDocument(DocumentWith(Clip(MontageOperator)), ClipId), null));
            Assert.Empty(manager.GetMatchingEditors(new ObjectsInDocument(DocumentWith(Clip(FilterOperator)), ClipId), null));
            Assert.Empty(manager.GetMatchingEditors("holiday.mpg", null));
        }

        [Fact]
        public void AMontageRanksLowerWithAnEffectOrTheEffectsHintAndAMontageHintWinsForAnyObject()
        {
            IDocument montage = DocumentWith(Clip(MontageOperator));
            IDocument montageEffect = DocumentWith(Clip(MontageOperator, "<Filter/>", typeof(IEffect)));

            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new ObjectsInDocument(montage, ClipId), "effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new ObjectsInDocument(montage, ClipId), "Effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new ObjectsInDocument(montageEffect, new[] { ClipId }), null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking("holiday.mpg", "Open in MONTAGE editor"));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new ObjectsInDocument(DocumentWith(Clip(FilterOperator)), ClipId), "montage"));
        }

        [Fact]
        public void AnOperatorUnknownByItsIdIsLookedUpByItsPropertyXmlAndAnyMissingPieceIsNoMontage()
        {
            Assert.True(_factory.CanOpenFromContextMenu(Clip(UnknownOperator, "<Montage/>"), null));
            Assert.False(_factory.CanOpenFromContextMenu(Clip(UnknownOperator, "<Title/>"), null));
            Assert.False(_factory.CanOpenFromContextMenu(Clip(FilterOperator, "<Montage/>"), null));
            Assert.False(_factory.CanOpenFromContextMenu(EngineObject.Make<IObjectSnapshot>(null), null));
            Assert.False(_factory.CanOpenFromContextMenu(EngineObject.Make<IObjectSnapshot>(new Dictionary<string, Func<object[], object>> { { "GetProperty", a => null } }, typeof(IAccessProperty)), null));
            Assert.False(_factory.CanOpenFromContextMenu("holiday.mpg", null));

            PublicInterface.Revoke(_operators);
            Assert.False(_factory.CanOpenFromContextMenu(Clip(MontageOperator), null));
        }
    }
}
