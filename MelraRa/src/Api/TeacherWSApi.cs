/*
 * Declares TeacherWSApi as a public class that has no members.
 */
using Api.Types;

namespace Api
{
	public class TeacherWSApi
	{
	}
}
