/*
 * A repeatable assembly attribute whose constructor discards its namespace name.
 */
using System;

namespace vc.cppcli.attributes.u { [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
internal class CppInlineNamespaceAttribute : Attribute
{
public CppInlineNamespaceAttribute(string namespaceName)
{
}
}

}
