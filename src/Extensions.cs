namespace Extensions
{
}
