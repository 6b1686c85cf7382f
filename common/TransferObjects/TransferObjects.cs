// The namespace of the product's shared transfer objects; the kit files import it and use none of its types.
namespace TransferObjects
{
}
