/*
 * Makes deep copies of object graphs by serializing them to JSON with Newtonsoft.Json and
 * deserializing that JSON with the same settings. Type names, shared references and cycles survive
 * the round trip, and a custom contract resolver drops properties of command and cancellation
 * types.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RensaTix.Helpers;
public static class DeepCopyExtensionMethods
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,  //  중요: 원래 타입 유지
            PreserveReferencesHandling = PreserveReferencesHandling.Objects, // 참조 유지
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,         // 순환 참조 직렬화
            NullValueHandling = NullValueHandling.Ignore,                    //null언법은 깊은 복사 시 무시
            ContractResolver = new SkipUnsupportedTypesContractResolver(),   //Commmand Object 복사 무시
            Error = (sender, args) =>
            {
                // Every serialization error is marked as handled, so a member that fails is
                // skipped and the copy can come back incomplete with no exception.
                args.ErrorContext.Handled = true;
            }
        };
        public static T DeepCopy<T>(T source)
        {
            // A null source gives default(T) and nothing is serialized.
            if (source == null)
                return default!;
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source,Settings),Settings);
           
        }
        private sealed class SkipUnsupportedTypesContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Properties whose type is or derives from ICommand, CancellationToken or
                // CancellationTokenSource are neither written nor read, so the copy keeps whatever
                // values its constructor gives them.
                return base.CreateProperties(type, memberSerialization)
                    .Where(p =>
                    {
                        var propType = p.PropertyType;

                        if (typeof(System.Windows.Input.ICommand).IsAssignableFrom(propType))
                            return false;

                        if (typeof(System.Threading.CancellationToken).IsAssignableFrom(propType))
                            return false;

                        if (typeof(System.Threading.CancellationTokenSource).IsAssignableFrom(propType))
                            return false;

                        return true;
                    })
                    .ToList();
            }
        }
    }
