// Namespaces that files of 007's molecule code import without using anything from them; they are
// declared here so that the imports resolve.

namespace TELVOTROEnums
{
}
