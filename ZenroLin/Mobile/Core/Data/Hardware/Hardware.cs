// The namespace OIDecoderClient imports; no type of it is used.
namespace ZenroLin.Mobile.Core.Data.Hardware{}
